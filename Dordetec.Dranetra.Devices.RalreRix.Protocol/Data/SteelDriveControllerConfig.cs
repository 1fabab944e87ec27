/*
 * Holds the controller's timing settings as a .NET configuration section. Each property reads and
 * writes its value through the section's string-keyed indexer, and its ConfigurationProperty
 * attribute supplies the default used when the config file leaves the attribute out. TimeSpan
 * defaults are written as strings and converted by the configuration system, so "00:00:00.500"
 * becomes half a second.
 */
using System;
using System.Configuration;

namespace Dordetec.Dranetra.Devices.RalreRix.Data
{
    /// <summary>
    /// Timing of the controller (section "steelDriveControllerConfig"). Clients use the same values as
    /// RPC timeouts, so theirs must not be shorter than the host's. A new instance holds the defaults.
    /// </summary>
    public class SteelDriveControllerConfig : ConfigurationSection
    {
        /// <summary>
        /// Returning false lets code assign properties on a section loaded from a config file, not
        /// only on a new instance; otherwise the base class rejects those setters because a loaded
        /// section is read-only.
        /// </summary>
        public override bool IsReadOnly() => false;

        /// <summary>
        /// The attribute name and the indexer key must stay identical, because the attribute
        /// declares the property and the indexer looks it up by that exact name.
        /// </summary>
        [ConfigurationProperty("bucketDrops", DefaultValue = 5)]
        public int BucketDrops
        {
            get { return (int)this["bucketDrops"]; }
            set { this["bucketDrops"] = value; }
        }

        [ConfigurationProperty("bucketPeriod", DefaultValue = "00:00:30")]
        public TimeSpan BucketPeriod
        {
            get { return (TimeSpan)this["bucketPeriod"]; }
            set { this["bucketPeriod"] = value; }
        }

        /// <summary>
        /// At the default 500 ms period, the 10 s UpdateTimeout below spans 20 update periods.
        /// </summary>
        [ConfigurationProperty("updatePeriod", DefaultValue = "00:00:00.500")]
        public TimeSpan UpdatePeriod
        {
            get { return (TimeSpan)this["updatePeriod"]; }
            set { this["updatePeriod"] = value; }
        }

        [ConfigurationProperty("updateTimeout", DefaultValue = "00:00:10")]
        public TimeSpan UpdateTimeout
        {
            get { return (TimeSpan)this["updateTimeout"]; }
            set { this["updateTimeout"] = value; }
        }

        /// <summary>
        /// Five minutes by default, far longer than every other timeout in this section.
        /// </summary>
        [ConfigurationProperty("moveTimeout", DefaultValue = "00:05:00")]
        public TimeSpan MoveTimeout
        {
            get { return (TimeSpan)this["moveTimeout"]; }
            set { this["moveTimeout"] = value; }
        }

        [ConfigurationProperty("stopTimeout", DefaultValue = "00:00:10")]
        public TimeSpan StopTimeout
        {
            get { return (TimeSpan)this["stopTimeout"]; }
            set { this["stopTimeout"] = value; }
        }

        [ConfigurationProperty("resetTimeout", DefaultValue = "00:00:20")]
        public TimeSpan ResetTimeout
        {
            get { return (TimeSpan)this["resetTimeout"]; }
            set { this["resetTimeout"] = value; }
        }

        /// <summary>
        /// The five-second default is shorter than the 30-second VariableDecay that follows.
        /// </summary>
        [ConfigurationProperty("variableUpdateTimeout", DefaultValue = "00:00:05")]
        public TimeSpan VariableUpdateTimeout
        {
            get { return (TimeSpan)this["variableUpdateTimeout"]; }
            set { this["variableUpdateTimeout"] = value; }
        }

        [ConfigurationProperty("variableDecay", DefaultValue = "00:00:30")]
        public TimeSpan VariableDecay
        {
            get { return (TimeSpan)this["variableDecay"]; }
            set { this["variableDecay"] = value; }
        }

        /// <summary>
        /// AfterConnectDelay and AfterResetDelay are plain waits rather than timeouts, with
        /// defaults of one and three seconds.
        /// </summary>
        [ConfigurationProperty("afterConnectDelay", DefaultValue = "00:00:01")]
        public TimeSpan AfterConnectDelay
        {
            get { return (TimeSpan)this["afterConnectDelay"]; }
            set { this["afterConnectDelay"] = value; }
        }

        [ConfigurationProperty("afterResetDelay", DefaultValue = "00:00:03")]
        public TimeSpan AfterResetDelay
        {
            get { return (TimeSpan)this["afterResetDelay"]; }
            set { this["afterResetDelay"] = value; }
        }

        /// <summary>
        /// The import and export timeouts differ by default: 30 s for import, 10 s for export.
        /// </summary>
        [ConfigurationProperty("importTimeout", DefaultValue = "00:00:30")]
        public TimeSpan ImportTimeout
        {
            get { return (TimeSpan)this["importTimeout"]; }
            set { this["importTimeout"] = value; }
        }

        [ConfigurationProperty("exportTimeout", DefaultValue = "00:00:10")]
        public TimeSpan ExportTimeout
        {
            get { return (TimeSpan)this["exportTimeout"]; }
            set { this["exportTimeout"] = value; }
        }
    }
}
