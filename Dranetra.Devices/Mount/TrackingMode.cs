/*
 * Tracking modes a mount reports: None, Sidereal or NearEarth.
 */
namespace Dranetra.Devices.Mount
{
    public enum TrackingMode
    {
        None,

        Sidereal,

        NearEarth
    }
}
