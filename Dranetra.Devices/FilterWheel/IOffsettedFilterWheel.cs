/*
 * Read-only Length offsets keyed by string, where any entry may be null.
 */
using System.Collections.Generic;
using Dranetra.Data;

namespace Dranetra.Devices.FilterWheel
{
    public interface IOffsettedFilterWheel
    {
        IReadOnlyDictionary< string, Length? > Offsets { get; }
    }
}
