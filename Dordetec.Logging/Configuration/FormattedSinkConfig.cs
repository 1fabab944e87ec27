using System.Configuration;

namespace Dordetec.Logging.Configuration
{
    /// <summary>
    /// Abstract base for sinks that write text: adds to SinkConfigElement a nested textFormatter
    /// element holding the formatter settings, as FileSinkConfig inherits.
    /// </summary>
    public abstract class FormattedSinkConfig : SinkConfigElement
    {
        [ConfigurationProperty("textFormatter")]
        public TextFormatterConfig TextFormatter
        {
            get { return (TextFormatterConfig)this["textFormatter"]; }
            set { this["textFormatter"] = value; }
        }
    }
}
