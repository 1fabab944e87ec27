/*
 * Settings for console output, read from a configuration element: whether the sink is on, its
 * default level, a nested colorMapper element, and what ConsoleTextFormatter writes before each
 * message. That formatter copies VerbosityThreshold and the sender header list when it is
 * constructed, then reads the include flags, ForceUtc and TimestampFormat on each event.
 */
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters;
using Dordetec.Logging.Interfaces;
using System.ComponentModel;
using System.Configuration;
namespace Dordetec.Logging.Configuration
{
    public class ConsoleSinkConfig : SinkConfigElement
    {
        [ConfigurationProperty("enabled", DefaultValue = true)]
        public override bool Enabled
        {
            get { return (bool)this["enabled"]; }
            set { this["enabled"] = value; }
        }

        /// <summary>
        /// Console output defaults to Informational, whereas the file and RabbitMQ sink configs
        /// default to Verbose.
        /// </summary>
        [ConfigurationProperty("defaultLevel", DefaultValue = EventLevel.Informational)]
        public override EventLevel DefaultLevel
        {
            get { return (EventLevel)this["defaultLevel"]; }
            set { this["defaultLevel"] = value; }
        }

        [ConfigurationProperty("colorMapper")]
        public ConsoleColorMapper ColorMapper
        {
            get { return (ConsoleColorMapper)this["colorMapper"]; }
            set { this["colorMapper"] = value; }
        }

        /// <summary>
        /// "T" is not a format specifier and is written literally; with ForceUtc a time on day 5 at
        /// 14:03:07.2 comes out as "05T14:03:07.2Z", while without it K writes the offset, such as
        /// "+02:00".
        /// </summary>
        [ConfigurationProperty("timestampFormat", DefaultValue = "ddTHH:mm:ss.fK")]
        public string TimestampFormat
        {
            get { return (string)this["timestampFormat"]; }
            set { this["timestampFormat"] = value; }
        }

        [ConfigurationProperty("forceUtc", DefaultValue = true)]
        public bool ForceUtc
        {
            get { return (bool)this["forceUtc"]; }
            set { this["forceUtc"] = value; }
        }

        /// <summary>
        /// ConsoleTextFormatter drops any event more verbose than this level before formatting,
        /// whatever DefaultLevel says.
        /// </summary>
        [ConfigurationProperty("verbosityThreshold", DefaultValue = EventLevel.Verbose)]
        public EventLevel VerbosityThreshold
        {
            get { return (EventLevel)this["verbosityThreshold"]; }
            set { this["verbosityThreshold"] = value; }
        }

        /// <summary>
        /// Leading sender segments found in this comma-separated list are cut off, so
        /// "Dordetec.Hubs.Chat.Room" is shown as "Chat.Room".
        /// </summary>
        [ConfigurationProperty("trimmedSenderHeaders", DefaultValue = "Dordetec,Abot,Dranetra,Devices,Hubs,Services")]
        [TypeConverter(typeof(CommaDelimitedStringCollectionConverter))]
        public CommaDelimitedStringCollection TrimmedSenderHeaders
        {
            get { return (CommaDelimitedStringCollection)this["trimmedSenderHeaders"]; }
            set { this["trimmedSenderHeaders"] = value; }
        }

        [ConfigurationProperty("includeTimestamp", DefaultValue = true)]
        public bool IncludeTimestamp
        {
            get { return (bool)this["includeTimestamp"]; }
            set { this["includeTimestamp"] = value;  }
        }

        [ConfigurationProperty("includeSender", DefaultValue = true)]
        public bool IncludeSender
        {
            get { return (bool)this["includeSender"]; }
            set { this["includeSender"] = value; }
        }

        /// <summary>
        /// When on, the level is written in upper case, such as "WARNING", after the timestamp and
        /// before the sender.
        /// </summary>
        [ConfigurationProperty("includeLevel", DefaultValue = false)]
        public bool IncludeLevel
        {
            get { return (bool)this["includeLevel"]; }
            set { this["includeLevel"] = value; }
        }
    }
}
