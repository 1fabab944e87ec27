using Dordetec.Logging.Interfaces;
using System.Configuration;

namespace Dordetec.Logging.Configuration
{
    /// <summary>
    /// Settings of the file sink's text formatter.
    /// </summary>
    public class TextFormatterConfig : ConfigurationElement
    {
        /// <summary>
        /// Applied by the formatter on top of the sink's level filter.
        /// </summary>
        [ConfigurationProperty("verbosityThreshold", DefaultValue = EventLevel.Verbose)]
        public EventLevel VerbosityThreshold
        {
            get { return (EventLevel)this["verbosityThreshold"]; }
            set { this["verbosityThreshold"] = value; }
        }

        [ConfigurationProperty("header", DefaultValue = "")]
        public string Header
        {
            get { return (string)this["header"]; }
            set { this["header"] = value; }
        }

        [ConfigurationProperty("footer", DefaultValue = "")]
        public string Footer
        {
            get { return (string)this["footer"]; }
            set { this["footer"] = value; }
        }

        [ConfigurationProperty("dateTimeFormat", DefaultValue = "yyyy-MM-ddTHH:mm:ss.fffK")]
        public string DateTimeFormat
        {
            get { return (string)this["dateTimeFormat"]; }
            set { this["dateTimeFormat"] = value; }
        }

        [ConfigurationProperty("forceUtc", DefaultValue = true)]
        public bool ForceUtc
        {
            get { return (bool)this["forceUtc"]; }
            set { this["forceUtc"] = value; }
        }

        /// <summary>
        /// True writes every entry with its level, sender, machine and process (FullInfoFormatter);
        /// false writes the timestamp and message only (SimpleFormatter).
        /// </summary>
        [ConfigurationProperty("fullInfo", DefaultValue = true)]
        public bool FullInfo
        {
            get { return (bool)this["fullInfo"]; }
            set { this["fullInfo"] = value; }
        }

        public override bool IsReadOnly()
        {
            return false;
        }
    }
}
