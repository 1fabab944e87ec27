/*
 * Maps the shared sink attributes and a keyed list of verbosity filters onto .NET configuration
 * elements, each property reading and writing the base class's attribute store under its XML name.
 * The filters reach ISinkConfig as IVerbosityFilter, and both element types return false from
 * IsReadOnly so code can change settings after they are loaded.
 */
using Dordetec.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Dordetec.Logging.Configuration
{
    /// <summary>
    /// Base of the sink settings: enabled, default level and the verbosity filters, written as
    /// &lt;verbosityFilters&gt;&lt;add sender="Dordetec.Hubs" level="Warning" /&gt;&lt;/verbosityFilters&gt;.
    /// </summary>
    public abstract class SinkConfigElement : ConfigurationElement, ISinkConfig
    {
        /// <summary>
        /// Defaults to false, so a sink stays off unless its element sets enabled.
        /// </summary>
        [ConfigurationProperty("enabled", DefaultValue = false)]
        public virtual bool Enabled
        {
            get { return (bool)this["enabled"]; }
            set { this["enabled"] = value; }
        }

        [ConfigurationProperty("defaultLevel", DefaultValue = EventLevel.Verbose)]
        public virtual EventLevel DefaultLevel
        {
            get { return (EventLevel)this["defaultLevel"]; }
            set { this["defaultLevel"] = value; }
        }

        [ConfigurationProperty("verbosityFilters")]
        [ConfigurationCollection(typeof(VerbosityFilterElement))]
        public VerbosityFilterCollection VerbosityFiltersConfig
        {
            get { return (VerbosityFilterCollection)this["verbosityFilters"]; }
            set { this["verbosityFilters"] = value; }
        }

        public IEnumerable<IVerbosityFilter> VerbosityFilters
        {
            // Casts each element as the collection enumerates it, in the order the filters appear
            // in configuration.
            get { return VerbosityFiltersConfig.Cast<IVerbosityFilter>(); }
        }

        /// <summary>
        /// Elements loaded from a configuration file are otherwise read-only at run time, and
        /// setting a property would throw.
        /// </summary>
        public override bool IsReadOnly()
        {
            return false;
        }
    }

    public class VerbosityFilterCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new VerbosityFilterElement();
        }

        /// <summary>
        /// Filters are keyed by their sender attribute.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((VerbosityFilterElement)element).Sender;
        }
    }

    public class VerbosityFilterElement : ConfigurationElement, IVerbosityFilter
    {
        [ConfigurationProperty("sender", IsRequired = true, IsKey = true)]
        public string Sender
        {
            get { return (string)this["sender"]; }
            set { this["sender"] = value; }
        }

        [ConfigurationProperty("level", DefaultValue = EventLevel.Verbose)]
        public EventLevel Level
        {
            get { return (EventLevel)this["level"]; }
            set { this["level"] = value; }
        }

        /// <summary>
        /// A prefix test: "Dordetec.Hubs" matches "Dordetec.Hubs" and "Dordetec.Hubs.Chat".
        /// </summary>
        public bool Matches(string sender)
        {
            // Ordinal, so the comparison is case-sensitive: "dordetec.hubs" does not match a
            // filter for "Dordetec.Hubs".
            return sender.StartsWith(Sender, StringComparison.Ordinal);
        }
    }
}
