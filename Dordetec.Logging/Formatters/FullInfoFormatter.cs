using System.IO;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters;
using Dordetec.Logging.Configuration;

namespace Dordetec.Logging.Formatters
{
    /// <summary>
    /// SimpleFormatter's line with the machine, the process and the entry's number before the
    /// message: "2026-01-14T09:30:12.512Z [PC1 Host#4242 run 1f...] #17 Informational Host: Started".
    /// </summary>
    public class FullInfoFormatter : IEventTextFormatter
    {
        readonly SimpleFormatter simpleFormatter;
        public FullInfoFormatter(TextFormatterConfig config)
        {
            simpleFormatter = new SimpleFormatter(config);
        }

        public void WriteEvent(EventEntry eventEntry, TextWriter writer)
        {
            var payload = new EventPayload(eventEntry.Payload);
            var message = "[" + payload.MachineName + " " + payload.ProcessName + "#" + payload.ProcessId + " run " + payload.ProcessRunId + "] #"
                + payload.Counter + " " + eventEntry.FormattedMessage;

            simpleFormatter.WriteEvent(new EventEntry(eventEntry.Timestamp, eventEntry.Schema, eventEntry.Payload, message), writer);
        }
    }
}
