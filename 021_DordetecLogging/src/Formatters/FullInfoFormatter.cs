using System.IO;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters;
using Dordetec.Logging.Configuration;

namespace Dordetec.Logging.Formatters
{
    /// <summary>
    /// Like SimpleFormatter, but the line also names the machine, the process and the entry's
    /// number: "2026-01-14T09:30:12.512Z [PC1 Host#4242 run 1f...] #17 Informational Host: Started".
    /// </summary>
    public class FullInfoFormatter : IEventTextFormatter
    {
        readonly TextFormatterConfig config;
        public FullInfoFormatter(TextFormatterConfig config)
        {
            this.config = config;
        }

        public void WriteEvent(EventEntry eventEntry, TextWriter writer)
        {
            if (eventEntry.Schema.Level > config.VerbosityThreshold.ToEnterpriseLevel())
                return;

            var payload = new EventPayload(eventEntry.Payload);

            if (!string.IsNullOrEmpty(config.Header))
                writer.WriteLine(config.Header);

            if (config.ForceUtc)
                writer.Write(eventEntry.Timestamp.UtcDateTime.ToString(config.DateTimeFormat));
            else
                writer.Write(eventEntry.Timestamp.ToString(config.DateTimeFormat));

            writer.Write(" [" + payload.MachineName + " " + payload.ProcessName + "#" + payload.ProcessId + " run " + payload.ProcessRunId + "] #" + payload.Counter + " ");
            writer.WriteLine(eventEntry.FormattedMessage);

            if (!string.IsNullOrEmpty(config.Footer))
                writer.WriteLine(config.Footer);
        }
    }
}
