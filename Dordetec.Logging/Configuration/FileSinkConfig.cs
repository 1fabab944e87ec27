/*
 * Settings for a file sink that writes formatted text, with the text formatter element inherited
 * from FormattedSinkConfig. Besides the on/off switch and default level, it holds the file path
 * with switches for variable expansion and directory creation, and rolling settings typed with the
 * Semantic Logging RollFileExistsBehavior and RollInterval enums: a size limit, a timestamp
 * pattern, what to do when a file name is taken, a time interval and how many archived files to
 * keep, plus an isAsync switch.
 */
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Sinks;
using Dordetec.Logging.Interfaces;
using System.Configuration;

namespace Dordetec.Logging.Configuration
{
    public class FileSinkConfig : FormattedSinkConfig
    {
        [ConfigurationProperty("enabled", DefaultValue = true)]
        public override bool Enabled
        {
            get { return (bool)this["enabled"]; }
            set { this["enabled"] = value; }
        }

        /// <summary>
        /// Unlike the console sink, which defaults to Informational, file output defaults to
        /// Verbose.
        /// </summary>
        [ConfigurationProperty("defaultLevel", DefaultValue = EventLevel.Verbose)]
        public override EventLevel DefaultLevel
        {
            get { return (EventLevel)this["defaultLevel"]; }
            set { this["defaultLevel"] = value; }
        }

        [ConfigurationProperty("fileName", DefaultValue = "logs/log.txt")]
        public string FileName
        {
            get { return (string)this["fileName"]; }
            set { this["fileName"] = value; }
        }

        [ConfigurationProperty("expandFileNameVariables", DefaultValue = true)]
        public bool ExpandFileNameVariables
        {
            get { return (bool)this["expandFileNameVariables"]; }
            set { this["expandFileNameVariables"] = value; }
        }

        [ConfigurationProperty("createDirectory", DefaultValue = true)]
        public bool CreateDirectory
        {
            get { return (bool)this["createDirectory"]; }
            set { this["createDirectory"] = value; }
        }

        [ConfigurationProperty("rollSizeKB", DefaultValue = 1024)]
        public int RollSizeKB
        {
            get { return (int)this["rollSizeKB"]; }
            set { this["rollSizeKB"] = value; }
        }

        /// <summary>
        /// The pattern contains no colons, which file names on Windows cannot hold, so dashes
        /// separate hours, minutes and seconds.
        /// </summary>
        [ConfigurationProperty("timestampPattern", DefaultValue = "yyyy-MM-ddTHH-mm-ss")]
        public string TimestampPattern
        {
            get { return (string)this["timestampPattern"]; }
            set { this["timestampPattern"] = value; }
        }

        [ConfigurationProperty("fileExistsBehavior", DefaultValue = RollFileExistsBehavior.Increment)]
        public RollFileExistsBehavior FileExistsBehavior
        {
            get { return (RollFileExistsBehavior)this["fileExistsBehavior"]; }
            set { this["fileExistsBehavior"] = value; }
        }

        /// <summary>
        /// With RollInterval.None as default, no time interval is set for rolling.
        /// </summary>
        [ConfigurationProperty("rollInterval", DefaultValue = RollInterval.None)]
        public RollInterval RollInterval
        {
            get { return (RollInterval)this["rollInterval"]; }
            set { this["rollInterval"] = value; }
        }

        [ConfigurationProperty("maxArchivedFiles", DefaultValue = 3)]
        public int MaxArchivedFiles
        {
            get { return (int)this["maxArchivedFiles"]; }
            set { this["maxArchivedFiles"] = value; }
        }

        [ConfigurationProperty("isAsync", DefaultValue = false)]
        public bool IsAsync
        {
            get { return (bool)this["isAsync"]; }
            set { this["isAsync"] = value; }
        }
    }
}
