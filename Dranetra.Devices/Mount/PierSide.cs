/*
 * Side of the pier, either West or East.
 */
namespace Dranetra.Devices.Mount
{
    public enum PierSide
    {
        West,

        East
    }
}
