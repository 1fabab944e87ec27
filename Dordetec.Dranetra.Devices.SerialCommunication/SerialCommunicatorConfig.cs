using System;
using System.Configuration;
using System.Linq;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    /// <summary>
    /// Represents configuration section for the 
    /// communicator rate controller.
    /// </summary>
    public class SerialCommunicatorConfig: ConfigurationSection
    {
        /// <summary>
        /// Gets the name of the configuration section.
        /// </summary>
        public const string SectionName = "communicatorConfig";

        /// <inheritdoc />
        public override bool IsReadOnly()
        {
            // Returning false lets the setters change values after the section has been loaded
            // from configuration.
            return false;
        }

        /// <summary>
        /// Gets or sets the query timeout.
        /// </summary>
        /// <value>
        /// The query timeout.
        /// </value>
        [ConfigurationProperty("queryTimeout", DefaultValue = 200)]
        public Int32 QueryTimeout
        {
            get { return (Int32)this["queryTimeout"]; }
            set { this["queryTimeout"] = value; }
        }

        /// <summary>
        /// Gets or sets the cooldown.
        /// </summary>
        /// <value>
        /// The cooldown.
        /// </value>
        [ConfigurationProperty("cooldown", DefaultValue = 500)]
        public Int32 Cooldown
        {
            get { return (Int32)this["cooldown"]; }
            set { this["cooldown"] = value; }
        }

        /// <summary>
        /// Gets or sets the maximum number of drops in the cooling down mode.
        /// </summary>
        [ConfigurationProperty("bucketMaxDrops", DefaultValue = 3)]
        public Int32 BucketMaxDrops
        {
            get { return (Int32)this["bucketMaxDrops"]; }
            set { this["bucketMaxDrops"] = value; }
        }

        /// <summary>
        /// Gets or sets the drop period of cooling down mode.
        /// </summary>
        [ConfigurationProperty("bucketDropPeriod", DefaultValue = 3600000)]
        public Int32 BucketDropPeriod
        {
            get { return (Int32)this["bucketDropPeriod"]; }
            set { this["bucketDropPeriod"] = value; }
        }

        /// <summary>
        /// Gets or sets the read buffer size.
        /// </summary>
        [ConfigurationProperty("bufferSize", DefaultValue = 64)]
        public Int32 BufferSize
        {
            get { return (Int32)this["bufferSize"]; }
            set { this["bufferSize"] = value; }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Only properties marked with ConfigurationPropertyAttribute are listed, producing for
            // example "QueryTimeout: 200, Cooldown: 500, BucketMaxDrops: 3, BucketDropPeriod:
            // 3600000, BufferSize: 64" with the defaults, in reflection order.
            return string.Join(", ",
                GetType()
                    .GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
                    .Where(it => it.GetCustomAttributes(typeof(ConfigurationPropertyAttribute), false).Any())
                    .Select(prop => string.Format("{0}: {1}", prop.Name, prop.GetValue(this)))
            );
        }

    }
}
