/*
 * Exposes an attached heater, with a generic variant that uses a hiding property to narrow the
 * heater's type.
 */
namespace Dranetra.Devices.CameraOld
{
    public interface IWindowHeaterEquipped
    {
        IWindowHeater WindowHeater { get; }
    }

    public interface IWindowHeaterEquipped< THeater > : IWindowHeaterEquipped
        where THeater : IWindowHeater
    {
        new THeater WindowHeater { get; }
    }
}
