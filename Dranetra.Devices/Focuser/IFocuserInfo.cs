/*
 * Focuser limits as a Length range, plus whether homing is supported.
 */
using Dranetra.Data;

namespace Dranetra.Devices.Focuser
{
    public interface IFocuserInfo
    {
        Length MinPosition { get; }

        Length MaxPosition { get; }

        bool CanHome { get; }
    }
}
