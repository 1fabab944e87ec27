namespace Dordetec.Logging.Interfaces
{
    /// <summary>
    /// Log levels in rising severity, so that a larger value is more severe and a threshold passes
    /// every level >= itself.
    /// </summary>
    public enum EventLevel
    {
        Verbose = 0,
        Informational = 1,
        Warning = 2,
        Error = 3,
        Critical = 4
    }
}
