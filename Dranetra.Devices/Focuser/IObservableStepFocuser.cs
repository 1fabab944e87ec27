/*
 * Step focuser that also pushes the current and target step counts as sequences.
 */
using System;

namespace Dranetra.Devices.Focuser
{
    public interface IObservableStepFocuser : IStepFocuser, IObservableFocuser
    {
        IObservable< int > StepsSequence { get; }

        IObservable< int > TargetStepsSequence { get; }
    }
}
