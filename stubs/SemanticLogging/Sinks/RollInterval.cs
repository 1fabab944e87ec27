// Stand-in for Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Sinks.RollInterval
// (Enterprise Library Semantic Logging, not served by any package registry).
namespace Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Sinks
{
    /// <summary>
    /// How often a rolling file rolls regardless of its size.
    /// </summary>
    public enum RollInterval
    {
        None,
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Year,
        Midnight
    }
}
