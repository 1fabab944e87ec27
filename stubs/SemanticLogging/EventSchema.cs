// Stand-in for Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Schema.EventSchema (Enterprise
// Library Semantic Logging, not served by any package registry): only the level Dordetec.Logging reads.
using System.Diagnostics.Tracing;

namespace Microsoft.Practices.EnterpriseLibrary.SemanticLogging
{
    /// <summary>
    /// The static description of an event; here only its level.
    /// </summary>
    public class EventSchema
    {
        public EventSchema(EventLevel level)
        {
            Level = level;
        }

        public EventLevel Level { get; }
    }
}
