/*
 * Read-only source of a single ambient Temperature value.
 */
using Dranetra.Data;

namespace Dranetra.Devices.TemperatureControl
{
    public interface IAmbientTemperatureProvider
    {
        Temperature AmbientTemperature { get; }
    }
}
