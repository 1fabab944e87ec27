/*
 * Temperature controller that also pushes current temperature, target temperature and on state as
 * sequences, one for each ITemperatureController getter.
 */
using System;
using Dranetra.Data;

namespace Dranetra.Devices.TemperatureControl
{
    public interface IObservableTemperatureController : ITemperatureController
    {
        IObservable< Temperature > CurrentTemperatureSequence { get; }

        IObservable< Temperature > TargetTemperatureSequence { get; }

        IObservable< bool > IsOnSequence { get; }
    }
}
