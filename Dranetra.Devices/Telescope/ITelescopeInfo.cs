/*
 * Telescope capability flags for mirror covers, tracking and parking support.
 */
namespace Dranetra.Devices.Telescope
{
    public interface ITelescopeInfo
    {
        bool HasMirrorCovers { get; }

        bool CanTrack { get; }

        bool CanPark { get; }
    }
}
