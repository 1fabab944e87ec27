/*
 * Step rotator that also pushes the current and target step counts as sequences.
 */
using System;

namespace Dranetra.Devices.Rotator
{
    public interface IObservableStepRotator : IStepRotator, IObservableRotator
    {
        IObservable< int > StepsSequence { get; }

        IObservable< int > TargetStepsSequence { get; }
    }
}
