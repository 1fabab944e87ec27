/*
 * Turns each call into an event entry and hands it to every built sink that accepts it, all under
 * one static lock shared by every Logger instance. Process details, the entry counter and the
 * built sinks are static, so all senders in the process share one numbering and one set of sinks.
 * The configuration is read on each write; when it differs from the one the sinks were built from,
 * the old sinks are disposed and new ones built before the entry is written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dordetec.Logging.Configuration;
using Dordetec.Logging.Interfaces;
using Dordetec.Logging.Sinks;
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging;

namespace Dordetec.Logging
{
    /// <summary>
    /// Writes the entries of one sender to the sinks that LoggingConfigLoader.Config enables. The
    /// sinks are built at the first write, so the configuration may still be changed after loggers
    /// are made, and built again when LoggingConfigLoader loads another configuration.
    /// </summary>
    public class Logger : ILogger
    {
        private static readonly object sync = new object();
        private static readonly Guid processRunId = Guid.NewGuid();
        private static ProcessInfo processInfo;
        private static LoggingConfig sinksConfig;
        private static IReadOnlyList<LogSink> sinks;
        private static long counter;

        private readonly string sender;

        static Logger()
        {
            // Disposes the sinks when the process exits, taking the lock so no write runs at the
            // same time; sinks may still be null if nothing was logged.
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                lock (sync)
                    LogSinks.Dispose(sinks);
            };
        }

        public Logger(string sender)
        {
            this.sender = sender;
        }

        public void Verbose(string message)
        {
            Write(EventLevel.Verbose, message);
        }

        public void Info(string message)
        {
            Write(EventLevel.Informational, message);
        }

        public void Warning(string message)
        {
            Write(EventLevel.Warning, message);
        }

        public void Error(string message)
        {
            Write(EventLevel.Error, message);
        }

        public void Critical(string message)
        {
            Write(EventLevel.Critical, message);
        }

        private void Write(EventLevel level, string message)
        {
            var config = LoggingConfigLoader.Config;

            lock (sync)
            {
                if (processInfo == null)
                {
                    // Filled once on the first write; the Process object is disposed after its id
                    // and name are copied.
                    using (var process = Process.GetCurrentProcess())
                        processInfo = new ProcessInfo(process.Id, process.ProcessName, Environment.CommandLine, processRunId);
                }

                if (sinksConfig != config)
                {
                    LogSinks.Dispose(sinks);
                    sinks = LogSinks.Build(config);
                    sinksConfig = config;
                }

                // The counter rises under the lock, so entries are numbered 1, 2, 3 in write order
                // across all loggers of the process, and each entry gets a fresh GUID as its event
                // id.
                var payload = EventPayload.Create(sender, message, ++counter, Guid.NewGuid().ToString(),
                    new MachineInfo(config.MachineId, Environment.MachineName), processInfo);
                var entry = new EventEntry(DateTimeOffset.Now, new EventSchema(level.ToEnterpriseLevel()), payload,
                    level + " " + sender + ": " + message);

                foreach (var sink in sinks)
                {
                    // A failing sink is reported to trace output and never reaches the caller.
                    try
                    {
                        if (sink.Allows(entry))
                            sink.Write(entry);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("Log sink " + sink.Name + " failed: " + e.GetFlatMessage("\n"));
                    }
                }
            }
        }
    }
}
