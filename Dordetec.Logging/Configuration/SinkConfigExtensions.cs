/*
 * Decides whether a sink takes an event: verbosity filters whose Matches accepts the sender set
 * the threshold, and DefaultLevel applies when none match.
 */
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging;
using System.Configuration;
using System.Linq;

namespace Dordetec.Logging.Configuration
{
    public static class SinkConfigExtensions
    {
        public static bool Allows(this ISinkConfig config, string sender, Interfaces.EventLevel level)
        {
            // filter all matching filters
            var suitableFilters = config.VerbosityFilters.Where(f => f.Matches(sender)).ToList();

            // When several filters match, the highest of their levels wins, and since passing
            // needs level >= threshold, the strictest matching filter decides.
            var threshold =
                suitableFilters.Count > 0
                ? suitableFilters.Max(f => f.Level)
                : config.DefaultLevel;

            return (level >= threshold);
        }

        public static bool Allows(this ISinkConfig config, EventEntry entry)
        {
            var payload = new EventPayload(entry.Payload);

            // The Semantic Logging level is converted so both sides of the comparison use the
            // Dordetec enum.
            var level = entry.Schema.Level.ToDordetecLevel();

            return config.Allows(payload.Sender, level);
        }
    }
}
