// Stand-in for Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Sinks.RollFileExistsBehavior
// (Enterprise Library Semantic Logging, not served by any package registry).
namespace Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Sinks
{
    /// <summary>
    /// What a roll does when the archive file name is already taken.
    /// </summary>
    public enum RollFileExistsBehavior
    {
        /// <summary>Replace the existing archive.</summary>
        Overwrite,

        /// <summary>Add a sequence number to the new archive's name.</summary>
        Increment
    }
}
