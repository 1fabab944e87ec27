using System.Configuration;

namespace Dordetec.Logging.Configuration
{
    /// <summary>
    /// Trace sink settings. Enabled and DefaultLevel come from the base element.
    /// </summary>
    public class TraceSinkConfig : SinkConfigElement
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
    }
}
