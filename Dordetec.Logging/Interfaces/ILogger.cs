namespace Dordetec.Logging.Interfaces
{
    /// <summary>
    /// Writes messages of one sender at the five levels.
    /// </summary>
    public interface ILogger
    {
        void Verbose(string message);

        void Info(string message);

        void Warning(string message);

        void Error(string message);

        void Critical(string message);
    }
}
