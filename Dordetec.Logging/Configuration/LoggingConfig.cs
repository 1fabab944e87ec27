/*
 * Maps a configuration section onto typed properties: a machine identifier and one nested settings
 * element for each sink (console, trace, file, trace listener and RabbitMQ). Each property reads
 * and writes the base class's indexer under the same key as its attribute name. The attribute
 * string and the indexer string must stay identical, or the value is stored under a key that is
 * never declared.
 */
using Dordetec.Logging.Interfaces;
using System;
using System.Configuration;
using System.Diagnostics.Tracing;

namespace Dordetec.Logging.Configuration
{
    /// <summary>
    /// The root section that holds the settings for every sink.
    /// </summary>
    public class LoggingConfig : ConfigurationSection
    {
        [ConfigurationProperty("machineId", DefaultValue = "00000000-0000-0000-0000-000000000000")]
        public Guid MachineId
        {
            // The cast relies on the declared Guid property type, which converts the attribute
            // text and the string default into a Guid.
            get { return (Guid)this["machineId"]; }
            set { this["machineId"] = value; }
        }

        /// <summary>
        /// The nested sink elements need no default here. They are ConfigurationElement types, so
        /// an absent element still yields an instance holding its own defaults.
        /// </summary>
        [ConfigurationProperty("consoleSink")]
        public ConsoleSinkConfig ConsoleSink
        {
            get { return (ConsoleSinkConfig)this["consoleSink"]; }
            set { this["consoleSink"] = value; }
        }

        [ConfigurationProperty("traceSink")]
        public TraceSinkConfig TraceSink
        {
            get { return (TraceSinkConfig)this["traceSink"]; }
            set { this["traceSink"] = value; }
        }

        [ConfigurationProperty("fileSink")]
        public FileSinkConfig FileSink
        {
            get { return (FileSinkConfig)this["fileSink"]; }
            set { this["fileSink"] = value; }
        }

        [ConfigurationProperty("traceListener")]
        public TraceListenerConfig TraceListener
        {
            get { return (TraceListenerConfig)this["traceListener"]; }
            set { this["traceListener"] = value; }
        }

        [ConfigurationProperty("rabbitMQSink")]
        public RabbitMQSinkConfig RabbitMQSink
        {
            get { return (RabbitMQSinkConfig)this["rabbitMQSink"]; }
            set { this["rabbitMQSink"] = value; }
        }

        /// <summary>
        /// Lets code build or change the section after it has been loaded.
        /// </summary>
        public override bool IsReadOnly()
        {
            return false;
        }
    }
}
