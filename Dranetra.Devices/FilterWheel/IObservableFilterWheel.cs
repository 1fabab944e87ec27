/*
 * Filter wheel that also pushes the current filter, the target filter and the moving state as
 * sequences.
 */
using System;

namespace Dranetra.Devices.FilterWheel
{
    public interface IObservableFilterWheel : IFilterWheel
    {
        IObservable< string > CurrentFilterSequence { get; }

        IObservable< string > TargetFilterSequence { get; }

        IObservable< bool > IsMovingSequence { get; }
    }
}
