/*
 * Packs the logger's entry data into a positional object list and reads it back into named
 * properties. Create and the constructor must agree on the index of each value, since the
 * constructor casts by position and a wrong order or type fails with an InvalidCastException.
 */
using System;
using System.Collections.ObjectModel;

namespace Dordetec.Logging
{
    /// <summary>
    /// Names the values of an event entry's payload, which Logger fills in this order.
    /// </summary>
    public class EventPayload
    {
        public EventPayload(ReadOnlyCollection<object> payload)
        {
            Sender = (string)payload[0];
            RawMessage = (string)payload[1];
            // Unboxing needs the exact boxed type: the counter is stored as a long, and an int
            // stored here would not unbox to long.
            Counter = (long)payload[2];
            EventId = (string)payload[3];
            MachineId = (Guid)payload[4];
            MachineName = (string)payload[5];
            ProcessId = (int)payload[6];
            ProcessName = (string)payload[7];
            ProcessCommandLine = (string)payload[8];
            ProcessRunId = (Guid)payload[9];
        }

        public static ReadOnlyCollection<object> Create(string sender, string rawMessage, long counter, string eventId,
            MachineInfo machine, ProcessInfo process)
        {
            // Ten values, indices 0 to 9, matching the constructor's reads.
            return new ReadOnlyCollection<object>(new object[]
            {
                sender, rawMessage, counter, eventId,
                machine.Id, machine.MachineName,
                process.Id, process.Name, process.CommandLine, process.RunId
            });
        }

        public string Sender { get; }
        public string RawMessage { get; }
        public long Counter { get; }
        public string EventId { get; }
        public Guid MachineId { get; }
        public string MachineName { get; }
        public int ProcessId { get; }
        public string ProcessName { get; }
        public string ProcessCommandLine { get; }
        public Guid ProcessRunId { get; }
    }
}
