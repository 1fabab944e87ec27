// Stand-in for Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters.IEventTextFormatter
// (Enterprise Library Semantic Logging, not served by any package registry).
using System.IO;

namespace Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters
{
    /// <summary>
    /// Writes one event as text.
    /// </summary>
    public interface IEventTextFormatter
    {
        void WriteEvent(EventEntry eventEntry, TextWriter writer);
    }
}
