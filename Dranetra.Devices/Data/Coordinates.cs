namespace Dranetra.Data
{
    /// <summary>
    /// Right ascension and declination; the mount contracts use it only as a value.
    /// </summary>
    public struct EquatorialCoordinates
    {
    }

    /// <summary>
    /// Altitude and azimuth; the mount contracts use it only as a value.
    /// </summary>
    public struct HorizontalCoordinates
    {
    }
}
