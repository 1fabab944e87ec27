using Dordetec.Logging.Interfaces;
using System.Collections.Generic;

namespace Dordetec.Logging.Configuration
{
    /// <summary>
    /// What a sink passes: entries at DefaultLevel or above, unless verbosity filters match the sender.
    /// </summary>
    public interface ISinkConfig
    {
        bool Enabled { get; }

        EventLevel DefaultLevel { get; }

        IEnumerable<IVerbosityFilter> VerbosityFilters { get; }
    }

    /// <summary>
    /// A level threshold for the senders it matches.
    /// </summary>
    public interface IVerbosityFilter
    {
        EventLevel Level { get; }

        bool Matches(string sender);
    }
}
