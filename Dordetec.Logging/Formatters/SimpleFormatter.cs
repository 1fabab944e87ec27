/*
 * Formats each event as an optional header line, a timestamp and the formatted message on one
 * line, and an optional footer line, with every part taken from a TextFormatterConfig.
 */
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters;
using Dordetec.Logging.Configuration;

namespace Dordetec.Logging.Formatters
{
    public class SimpleFormatter : IEventTextFormatter
    {
        readonly TextFormatterConfig config;
        public SimpleFormatter(TextFormatterConfig config)
        {
            this.config = config;
        }

        /// <summary>
        /// Writes to the writer the event message formatted.
        /// </summary>
        /// <param name="eventEntry">The event to format.</param>
        /// <param name="writer">The writer.</param>
        public void WriteEvent(EventEntry eventEntry, TextWriter writer)
        {
            // Larger System.Diagnostics.Tracing levels are more verbose, so with a threshold of
            // Informational (4) a Verbose event (5) is dropped while Warning (3) passes; the
            // threshold is converted again on every event.
            if (eventEntry.Schema.Level > config.VerbosityThreshold.ToEnterpriseLevel())
                return;

            // A null or empty header writes no line at all rather than a blank one.
            if (!string.IsNullOrEmpty(config.Header))
                writer.WriteLine(config.Header);

            // option to force UTC:
            if (config.ForceUtc)
                writer.Write(eventEntry.Timestamp.UtcDateTime.ToString(config.DateTimeFormat));
            else
                writer.Write(eventEntry.Timestamp.ToString(config.DateTimeFormat));

            writer.Write(" ");
            writer.WriteLine(eventEntry.FormattedMessage);

            if (!string.IsNullOrEmpty(config.Footer))
                writer.WriteLine(config.Footer);
        }
    }
}
