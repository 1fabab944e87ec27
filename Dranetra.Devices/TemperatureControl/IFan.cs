/*
 * Fan states and a fan contract that turns the fan off, on at a speed, or to automatic, and
 * reports its state and current and target speed.
 */
using System.Threading.Tasks;

namespace Dranetra.Devices.TemperatureControl
{
    public enum FanState
    {
        Off,

        On,

        Auto
    }


    public interface IFan
    {
        FanState FanState { get; }

        double Speed { get; }

        double TargetSpeed { get; }

        Task TurnOffAsync();

        Task TurnOnAsync( double speed );

        Task TurnAutoAsync();
    }
}
