/*
 * Focuser whose Info is narrowed to a specific info type.
 */
namespace Dranetra.Devices.Focuser
{
    public interface IFocuser< out TInfo > : IFocuser
        where TInfo : IFocuserInfo
    {
        new TInfo Info { get; }
    }
}
