/*
 * Focuser that also pushes position, target position, temperature, moving and homed state as
 * sequences, one for each IFocuser getter except Info.
 */
using System;
using Dranetra.Data;

namespace Dranetra.Devices.Focuser
{
    public interface IObservableFocuser : IFocuser
    {
        IObservable< Length > PositionSequence { get; }

        IObservable< Length > TargetPositionSequence { get; }

        IObservable< Temperature > TemperatureSequence { get; }

        IObservable< bool > IsMovingSequence { get; }

        IObservable< bool > IsHomedSequence { get; }
    }
}
