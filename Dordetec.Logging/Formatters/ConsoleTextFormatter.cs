using Microsoft.Practices.EnterpriseLibrary.SemanticLogging;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters;
using Dordetec.Logging.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dordetec.Logging.Formatters
{
    /// <summary>
    /// The console text formatter, formats only the event message on a line.
    /// </summary>
    public class ConsoleTextFormatter : IEventTextFormatter
    {
        /// <summary>
        /// Leading sender segments to drop from the sender header, read once from the
        /// configuration.
        /// </summary>
        private readonly List<string> trimmedSenderHeaders;
        
        readonly ConsoleSinkConfig config;
        readonly System.Diagnostics.Tracing.EventLevel verbosityThreshold;

        public ConsoleTextFormatter(ConsoleSinkConfig config)
        {
            this.config = config;
            // Converted once here so that each event only needs an enum comparison.
            verbosityThreshold = config.VerbosityThreshold.ToEnterpriseLevel();

            trimmedSenderHeaders = config.TrimmedSenderHeaders.Cast<string>().ToList();
        }

        /// <summary>
        /// Writes to the writer the event message formatted.
        /// </summary>
        /// <param name="eventEntry">The event to format.</param>
        /// <param name="writer">The writer.</param>
        public void WriteEvent(EventEntry eventEntry, TextWriter writer)
        {
            // Lower values are more severe. Events whose level is numerically above the threshold
            // are dropped.
            var level = eventEntry.Schema.Level;

            // hard verbosity threshold:
            if (verbosityThreshold < level)
                return;

            var payload = new EventPayload(eventEntry.Payload);

            var headers = new List<string>();

            if (config.IncludeTimestamp)
            {
                if (config.ForceUtc)
                    headers.Add(eventEntry.Timestamp.UtcDateTime.ToString(config.TimestampFormat));
                else
                    headers.Add(eventEntry.Timestamp.ToString(config.TimestampFormat));
            }

            if (config.IncludeLevel)
                headers.Add(level.ToString().ToUpper());

            if (config.IncludeSender)
                headers.Add(Trim(payload.Sender));

            // ouput headers and message:
            if (headers.Count > 0 )
                writer.WriteLine(String.Join(" ", headers) + ": " + payload.RawMessage);
            else
                writer.WriteLine(payload.RawMessage);
        }

        /// <summary>
        /// Drops leading segments that are in the trimmed header list and stops at the first
        /// segment that is not. With the default list, "Dordetec.Hubs.Chat.Room" becomes
        /// "Chat.Room". If every segment matches, the result is empty.
        /// </summary>
        string Trim(string sender)
        {
            var splitted = sender.Split('.');

            return string.Join(".", splitted.SkipWhile(s => trimmedSenderHeaders.Contains(s)));
        }
    }

}
