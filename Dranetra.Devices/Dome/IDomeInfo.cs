/*
 * Capability flags for a dome that callers can check for tracking, rotation, shutter, segments,
 * azimuth sync, homing, parking, watchdog guarding, altitude motion and intermediate opening
 * levels.
 */
namespace Dranetra.Devices.Dome
{
    public interface IDomeInfo
    {
        bool CanTrack { get; }

        bool CanRotate { get; }
        
        bool HasShutter { get; }

        bool HasSegments { get; }

        bool CanSyncAzimuth { get; }

        bool CanFindHome { get; }

        bool CanPark { get; }

        bool IsWatchdogGuarded { get; }
        
        bool CanMoveAltitudewise { get; }

        bool CanMoveToIntermediateOpeningLevels { get; }
    }
}
