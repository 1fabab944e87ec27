/*
 * Builds the list of sinks from a configuration and supplies the writers they use. Each LogSink
 * pairs a filter with a write action and holds the object to dispose when it owns one, which here
 * is the file and broker sinks. Build adds sinks in a fixed order (console, file, trace, trace
 * listener, broker), which is the order Logger writes to them; the file and broker sinks go
 * through TryBuild, so a failure there only leaves that sink out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Dordetec.Logging.Configuration;
using Dordetec.Logging.Formatters;
using Dordetec.Logging.Interfaces;
using Dordetec.Logging.RabbitMQ;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters;

namespace Dordetec.Logging.Sinks
{
    /// <summary>
    /// One output of the logger: which entries it takes and how it writes them.
    /// </summary>
    public class LogSink
    {
        public LogSink(string name, Func<EventEntry, bool> allows, Action<EventEntry> write, IDisposable resource = null)
        {
            Name = name;
            Allows = allows;
            Write = write;
            Resource = resource;
        }

        public string Name { get; }
        public Func<EventEntry, bool> Allows { get; }
        public Action<EventEntry> Write { get; }
        public IDisposable Resource { get; }
    }

    /// <summary>
    /// Builds the sinks a logging configuration enables: console, rolling file, trace, trace
    /// listener and message broker.
    /// </summary>
    public static class LogSinks
    {
        public static IReadOnlyList<LogSink> Build(LoggingConfig config)
        {
            var sinks = new List<LogSink>();

            if (config.ConsoleSink.Enabled)
            {
                var formatter = new ConsoleTextFormatter(config.ConsoleSink);
                var colors = config.ConsoleSink.ColorMapper;
                // The formatter and color mapper are taken once at build time and captured by the
                // write action.
                sinks.Add(new LogSink("console", config.ConsoleSink.Allows, e => WriteToConsole(formatter, colors, e)));
            }

            if (config.FileSink.Enabled)
            {
                var fileSink = TryBuild("file", () => new RollingFileSink(config.FileSink, CreateFormatter(config.FileSink.TextFormatter)));
                if (fileSink != null)
                    sinks.Add(new LogSink("file", config.FileSink.Allows, fileSink.Write, fileSink));
            }

            if (config.TraceSink.Enabled)
            {
                var traceSink = config.TraceSink;
                sinks.Add(new LogSink("trace", traceSink.Allows,
                    e => Trace.WriteLine(e.Schema.Level.ToDordetecLevel() + " " + GetSenderAndMessage(e, traceSink.IncludeFullSenderInfo))));
            }

            // Added for every configuration without an enabled check, and filtered only by the
            // listener's DefaultLevel, not by verbosity filters: with DefaultLevel Warning,
            // Warning, Error and Critical entries pass.
            var listener = config.TraceListener;
            sinks.Add(new LogSink("traceListener", e => e.Schema.Level.ToDordetecLevel() >= listener.DefaultLevel, e => WriteToTraceListeners(listener, e)));

            if (config.RabbitMQSink.Enabled)
            {
                var rabbitMQSink = TryBuild("rabbitMQ", () => new RabbitMQSink(config.RabbitMQSink));
                if (rabbitMQSink != null)
                    sinks.Add(new LogSink("rabbitMQ", config.RabbitMQSink.Allows, rabbitMQSink.OnNext, rabbitMQSink));
            }

            return sinks;
        }

        /// <summary>
        /// Only sinks with a resource need disposing; a null list, as before the first build, is
        /// ignored.
        /// </summary>
        public static void Dispose(IReadOnlyList<LogSink> sinks)
        {
            if (sinks == null)
                return;

            foreach (var sink in sinks)
                sink.Resource?.Dispose();
        }

        private static IEventTextFormatter CreateFormatter(TextFormatterConfig config)
        {
            // FullInfo true picks FullInfoFormatter, which itself wraps a SimpleFormatter with the
            // same settings.
            return config.FullInfo ? (IEventTextFormatter)new FullInfoFormatter(config) : new SimpleFormatter(config);
        }

        /// <summary>
        /// A sink that cannot be built (for example, no broker) is reported like a failed
        /// configuration load and left out, so logging never stops the application.
        /// </summary>
        private static T TryBuild<T>(string name, Func<T> build) where T : class
        {
            try
            {
                return build();
            }
            catch (Exception ex)
            {
                // Written to the console and to trace output, then null is returned so Build skips
                // the sink.
                var msg = "Building the " + name + " log sink failed: " + ex.GetFlatMessage("\n");

                Console.WriteLine(msg);
                Trace.WriteLine(msg);
                return null;
            }
        }

        private static void WriteToConsole(ConsoleTextFormatter formatter, ConsoleColorMapper colors, EventEntry entry)
        {
            var text = Format(formatter, entry);
            // An empty result, when the formatter writes nothing for the entry, leaves the console
            // color untouched.
            if (text.Length == 0)
                return;

            var color = colors.Map(entry.Schema.Level);
            if (color.HasValue)
                Console.ForegroundColor = color.Value;

            Console.Out.Write(text);

            // Reset only when a color was set, so entries without a mapped color keep the
            // console's current color.
            if (color.HasValue)
                Console.ResetColor();
        }

        private static void WriteToTraceListeners(TraceListenerConfig config, EventEntry entry)
        {
            // ForceUtc converts to UTC before formatting; otherwise the entry's own offset, the
            // local time taken in Logger, is kept.
            var timestamp = config.ForceUtc
                ? entry.Timestamp.UtcDateTime.ToString(config.TimestampFormat)
                : entry.Timestamp.ToString(config.TimestampFormat);
            var text = timestamp + " " + GetSenderAndMessage(entry, config.IncludeFullSenderInfo);

            // Critical and Error both go to TraceError, Warning to TraceWarning, and Informational
            // and Verbose to TraceInformation.
            switch (entry.Schema.Level.ToDordetecLevel())
            {
                case EventLevel.Critical:
                case EventLevel.Error:
                    Trace.TraceError(text);
                    break;
                case EventLevel.Warning:
                    Trace.TraceWarning(text);
                    break;
                default:
                    Trace.TraceInformation(text);
                    break;
            }
        }

        /// <summary>
        /// "Host: Started", or with the full sender info "Host [PC1 Host#4242]: Started".
        /// </summary>
        private static string GetSenderAndMessage(EventEntry entry, bool includeFullSenderInfo)
        {
            var payload = new EventPayload(entry.Payload);
            var sender = includeFullSenderInfo
                ? payload.Sender + " [" + payload.MachineName + " " + payload.ProcessName + "#" + payload.ProcessId + "]"
                : payload.Sender;

            // Uses the raw message rather than FormattedMessage, which already starts with level
            // and sender, so neither is repeated; the trace sink puts the level in front itself.
            return sender + ": " + payload.RawMessage;
        }

        internal static string Format(IEventTextFormatter formatter, EventEntry entry)
        {
            // Renders the entry into a string, so callers can test for empty output before
            // writing.
            using (var writer = new StringWriter())
            {
                formatter.WriteEvent(entry, writer);
                return writer.ToString();
            }
        }
    }
}
