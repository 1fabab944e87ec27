/*
 * Publishes the opening level, the target level and the moving state as observable sequences,
 * alongside the plain IOpenable getters.
 */
using System;

namespace Dranetra.Devices.Dome
{
    public interface IObservableOpenable : IOpenable
    {
        IObservable< float > OpeningLevelSequence { get; }

        IObservable< float > TargetOpeningLevelSequence { get; }
        
        IObservable< bool > IsMovingSequence { get; }
    }
}
