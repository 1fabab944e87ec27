namespace Dranetra.Data
{
    /// <summary>
    /// An angle; the device contracts use it only as a value, so it has no members yet.
    /// </summary>
    public struct Angle
    {
    }
}
