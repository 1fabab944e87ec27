// Stand-in for Microsoft.Practices.EnterpriseLibrary.SemanticLogging.EventEntry (Enterprise Library
// Semantic Logging, not served by any package registry): only the members Dordetec.Logging calls.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Practices.EnterpriseLibrary.SemanticLogging
{
    /// <summary>
    /// One logged event: when it happened, its schema (level), its payload values and its message.
    /// </summary>
    public class EventEntry
    {
        public EventEntry(DateTimeOffset timestamp, EventSchema schema, ReadOnlyCollection<object> payload, string formattedMessage)
        {
            Timestamp = timestamp;
            Schema = schema;
            Payload = payload;
            FormattedMessage = formattedMessage;
        }

        public DateTimeOffset Timestamp { get; }

        public EventSchema Schema { get; }

        public ReadOnlyCollection<object> Payload { get; }

        public string FormattedMessage { get; }
    }
}
