/*
 * Supplies console colors per event level as a configuration element: each of the five attributes
 * holds a nullable ConsoleColor with its own default, and Map, the IConsoleColorMapper member from
 * Semantic Logging, picks one of them for a System.Diagnostics.Tracing level. Because IsReadOnly
 * returns false, the colors can also be changed in code after the section is loaded.
 */
using Microsoft.Practices.EnterpriseLibrary.SemanticLogging.Formatters;
using System;
using System.Configuration;
using System.Diagnostics.Tracing;

namespace Dordetec.Logging.Configuration
{
    public class ConsoleColorMapper : ConfigurationElement, IConsoleColorMapper
    {
        [ConfigurationProperty("verbose", DefaultValue = "Green")]
        public ConsoleColor? Verbose
        {
            get { return (ConsoleColor?)this["verbose"]; }
            set { this["verbose"] = value; }
        }

        [ConfigurationProperty("info", DefaultValue = "Gray")]
        public ConsoleColor? Info
        {
            get { return (ConsoleColor?)this["info"]; }
            set { this["info"] = value; }
        }

        [ConfigurationProperty("warning", DefaultValue = "Yellow")]
        public ConsoleColor? Warning
        {
            get { return (ConsoleColor?)this["warning"]; }
            set { this["warning"] = value; }
        }

        [ConfigurationProperty("error", DefaultValue = "Red")]
        public ConsoleColor? Error
        {
            get { return (ConsoleColor?)this["error"]; }
            set { this["error"] = value; }
        }

        [ConfigurationProperty("critical", DefaultValue = "Magenta")]
        public ConsoleColor? Critical
        {
            get { return (ConsoleColor?)this["critical"]; }
            set { this["critical"] = value; }
        }

        public override bool IsReadOnly()
        {
            return false;
        }

        public ConsoleColor? Map(EventLevel eventLevel)
        {
            switch (eventLevel)
            {
                // LogAlways has no color of its own and is shown in the Critical color.
                case EventLevel.LogAlways:
                case EventLevel.Critical:
                    return Critical;

                case EventLevel.Error:
                    return Error;

                case EventLevel.Informational:
                    return Info;

                case EventLevel.Verbose:
                    return Verbose;

                case EventLevel.Warning:
                    return Warning;

                // A value outside the six named levels, such as an integer cast to EventLevel,
                // raises ArgumentException instead of falling back to a color.
                default:
                    throw new ArgumentException("Unknown EventLevel: " + eventLevel);
            }
        }
    }
}
