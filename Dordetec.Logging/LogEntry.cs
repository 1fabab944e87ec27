using System;
using System.Collections.Generic;
using Dordetec.Logging.Interfaces;

namespace Dordetec.Logging
{
    /// <summary>
    /// One log entry as published to the message broker (serialized to JSON).
    /// </summary>
    public class LogEntry
    {
        public LogEntry(DateTimeOffset timestamp, EventLevel level, string sender, string message, long counter, string eventId,
            string exception, MachineInfo machineInfo, ProcessInfo processInfo, IDictionary<string, string> properties)
        {
            Timestamp = timestamp;
            Level = level;
            Sender = sender;
            Message = message;
            Counter = counter;
            EventId = eventId;
            Exception = exception;
            MachineInfo = machineInfo;
            ProcessInfo = processInfo;
            Properties = properties;
        }

        public DateTimeOffset Timestamp { get; }
        public EventLevel Level { get; }

        public string Sender { get; }
        public string Message { get; }
        /// <summary>
        /// Number of the entry within its process, counting from 1.
        /// </summary>
        public long Counter { get; }
        public string EventId { get; }
        public string Exception { get; }
        public MachineInfo MachineInfo { get; }
        public ProcessInfo ProcessInfo { get; }
        public IDictionary<string, string> Properties { get; }
    }

    public class MachineInfo
    {
        public MachineInfo(Guid id, string machineName)
        {
            Id = id;
            MachineName = machineName;
        }

        /// <summary>
        /// LoggingConfig.MachineId, which is empty unless the configuration sets it.
        /// </summary>
        public Guid Id { get; }
        public string MachineName { get; }
    }

    public class ProcessInfo
    {
        public ProcessInfo(int id, string name, string commandLine, Guid runId)
        {
            Id = id;
            Name = name;
            CommandLine = commandLine;
            RunId = runId;
        }

        public int Id { get; }
        public string Name { get; }
        public string CommandLine { get; }
        /// <summary>
        /// New for each run of a process, so that entries of two runs with the same process id differ.
        /// </summary>
        public Guid RunId { get; }
    }
}
