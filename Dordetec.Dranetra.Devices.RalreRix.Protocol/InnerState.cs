/*
 * Enumerates four motion states with fixed integer codes 0 through 3.
 */
namespace Dordetec.Dranetra.Devices.RalreRix.Protocol
{
    public enum InnerState
    {
        Stopped = 0,
        GoingUp = 1,
        GoingDown = 2,
        Zeroed = 3
    }
}
