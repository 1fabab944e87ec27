/*
 * Configuration element for a trace listener: whether full sender info is written, a default level
 * of Informational, and a timestamp format with a UTC switch, both with the console sink's
 * defaults. IsReadOnly returns false, so these can be changed in code after loading.
 */
using Dordetec.Logging.Interfaces;
using System.Configuration;

namespace Dordetec.Logging.Configuration
{

    public class TraceListenerConfig : ConfigurationElement
    {
        /// <summary>
        /// Whether to include full sender info in output
        /// </summary>
        [ConfigurationProperty("includeFullSenderInfo", DefaultValue = false)]
        public bool IncludeFullSenderInfo
        {
            get { return (bool)this["includeFullSenderInfo"]; }
            set { this["includeFullSenderInfo"] = value; }
        }

        [ConfigurationProperty("defaultLevel", DefaultValue = EventLevel.Informational)]
        public EventLevel DefaultLevel
        {
            get { return (EventLevel)this["defaultLevel"]; }
            set { this["defaultLevel"] = value; }
        }

        /// <summary>
        /// "T" is written literally, and K gives "Z" for UTC times or an offset such as "+02:00"
        /// otherwise.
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

        public override bool IsReadOnly()
        {
            return false;
        }
    }
}
