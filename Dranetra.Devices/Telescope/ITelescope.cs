/*
 * Read-only telescope state: altitude, azimuth and current and target right ascension and
 * declination as plain doubles, then mirror cover, parked, slewing and tracking flags, and pier
 * side as a string rather than the PierSide enum.
 */
namespace Dranetra.Devices.Telescope
{
    public interface ITelescope
    {
        ITelescopeInfo Info { get; }

        double Altitude { get; }

        double Azimuth { get; }

        double CurrentDeclination { get; }

        double CurrentRightAscension { get; }

        double TargetDeclination { get; }

        double TargetRightAscension { get; }

        bool IsMirrorCoverClosed { get; }

        bool IsParked { get; }

        bool IsSlewing { get; }

        bool IsTracking { get; }

        string PierSide { get; }
    }
}
