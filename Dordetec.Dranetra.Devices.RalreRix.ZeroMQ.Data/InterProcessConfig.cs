/*
 * A configuration section, read under the name interProcessConfig, holding the timeouts, ports and
 * start-up switch for inter-process messaging. Each property reads and writes the element's
 * indexer under its attribute name and casts the stored value. Attributes missing from the file
 * fall back to the DefaultValue given in the attribute.
 */
using System;
using System.Configuration;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    /// <summary>
    /// Used in app.config
    /// </summary>
    public class InterProcessConfig : ConfigurationSection
    {
        public const string SectionName = "interProcessConfig";

        /// <summary>
        /// TimeSpan defaults are written as strings in hh:mm:ss form and converted by the
        /// configuration system, so this heartbeat period defaults to one minute.
        /// </summary>
        [ConfigurationProperty("chHeartbeatPeriod", DefaultValue = "00:01:00")]
        public TimeSpan CHHeartbeatPeriod
        {
            get { return (TimeSpan)this["chHeartbeatPeriod"]; }
            set { this["chHeartbeatPeriod"] = value; }
        }

        /// <summary>
        /// Defaults to 15 seconds; register and unregister default to 30 seconds each and the
        /// supervisor termination delay to one minute.
        /// </summary>
        [ConfigurationProperty("serviceStartTimeout", DefaultValue = "00:00:15")]
        public TimeSpan ServiceStartTimeout
        {
            get { return (TimeSpan)this["serviceStartTimeout"]; }
            set { this["serviceStartTimeout"] = value; }
        }

        [ConfigurationProperty("hostExecutable")]
        public string HostExecutable
        {
            get { return (string)this["hostExecutable"]; }
            set { this["hostExecutable"] = value; }
        }

        [ConfigurationProperty("registerTimeout", DefaultValue = "00:00:30")]
        public TimeSpan RegisterTimeout
        {
            get { return (TimeSpan)this["registerTimeout"]; }
            set { this["registerTimeout"] = value; }
        }

        [ConfigurationProperty("unregisterTimeout", DefaultValue = "00:00:30")]
        public TimeSpan UnregisterTimeout
        {
            get { return (TimeSpan)this["unregisterTimeout"]; }
            set { this["unregisterTimeout"] = value; }
        }

        [ConfigurationProperty("supervisorTerminationDelay", DefaultValue = "00:01:00")]
        public TimeSpan SupervisorTerminationDelay
        {
            get { return (TimeSpan)this["supervisorTerminationDelay"]; }
            set { this["supervisorTerminationDelay"] = value; }
        }

        /// <summary>
        /// The three ports default to consecutive numbers, 23000 to 23002, and each can be
        /// overridden separately.
        /// </summary>
        [ConfigurationProperty("rpcPort", DefaultValue = 23000)]
        public int RpcPort
        {
            get { return (int)this["rpcPort"]; }
            set { this["rpcPort"] = value; }
        }

        [ConfigurationProperty("clientSideSubscriptionPort", DefaultValue = 23001)]
        public int ClientSideSubscriptionPort
        {
            get { return (int)this["clientSideSubscriptionPort"]; }
            set { this["clientSideSubscriptionPort"] = value; }
        }

        [ConfigurationProperty("controllerSideSubscriptionPort", DefaultValue = 23002)]
        public int ControllerSideSubscriptionPort
        {
            get { return (int)this["controllerSideSubscriptionPort"]; }
            set { this["controllerSideSubscriptionPort"] = value; }
        }

        /// <summary>
        /// Defaults to true when the attribute is absent.
        /// </summary>
        [ConfigurationProperty("bootUpServer", DefaultValue = true)]
        public bool BootUpServer
        {
            get { return (bool)this["bootUpServer"]; }
            set { this["bootUpServer"] = value; }
        }

        /// <summary>
        /// Returning false keeps the setters usable at run time, since ConfigurationElement throws
        /// on writes to a read-only element.
        /// </summary>
        public override bool IsReadOnly() => false;
    }
}
