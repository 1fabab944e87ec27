/*
 * Temperature controller reporting current and target Temperature and an on flag, with async
 * commands to set a target or turn off.
 */
using System.Threading.Tasks;
using Dranetra.Data;

namespace Dranetra.Devices.TemperatureControl
{
    public interface ITemperatureController
    {
        Temperature CurrentTemperature { get; }

        Temperature TargetTemperature { get; }

        bool IsOn { get; }

        Task SetTemperatureAsync( Temperature temperature );

        Task TurnOffAsync();
    }
}
