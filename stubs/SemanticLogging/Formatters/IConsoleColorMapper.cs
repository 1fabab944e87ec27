// Stand-in for Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters.IConsoleColorMapper
// (Enterprise Library Semantic Logging, not served by any package registry).
using System;
using System.Diagnostics.Tracing;

namespace Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters
{
    /// <summary>
    /// Picks the console colour of an event level; null keeps the current colour.
    /// </summary>
    public interface IConsoleColorMapper
    {
        ConsoleColor? Map(EventLevel eventLevel);
    }
}
