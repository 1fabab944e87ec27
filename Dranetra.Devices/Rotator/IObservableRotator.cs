/*
 * Rotator that also pushes position, target position, moving and homed state as sequences, one for
 * each IRotator getter.
 */
using System;
using Dranetra.Data;

namespace Dranetra.Devices.Rotator
{
    public interface IObservableRotator : IRotator
    {
        IObservable< Angle > PositionSequence { get; }

        IObservable< Angle > TargetPositionSequence { get; }

        IObservable< bool > IsMovingSequence { get; }

        IObservable< bool > IsHomedSequence { get; }
    }
}
