/*
 * Ambient temperature provider that also pushes its readings as a Temperature sequence.
 */
using System;
using Dranetra.Data;

namespace Dranetra.Devices.TemperatureControl
{
    public interface IObservableAmbientTemperatureProvider : IAmbientTemperatureProvider
    {
        IObservable<Temperature> AmbientTemperatureSequence { get; }
    }
}
