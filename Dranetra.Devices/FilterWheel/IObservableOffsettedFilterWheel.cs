/*
 * Offsets as one observable sequence for each string key, where a null Length carries no value.
 */
using System;
using System.Collections.Generic;
using Dranetra.Data;

namespace Dranetra.Devices.FilterWheel
{
    public interface IObservableOffsettedFilterWheel : IOffsettedFilterWheel
    {
        IReadOnlyDictionary< string, IObservable< Length? > > OffsetsSequence { get; }
    }
}
