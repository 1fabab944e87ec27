/*
 * Dome that also pushes its openable state and its parked flag as sequences.
 */
using System;

namespace Dranetra.Devices.Dome
{
    public interface IObservableDome : IDome, IObservableControllableOpenable
    {
        IObservable< bool > IsParkedSequence { get; }
    }
}
