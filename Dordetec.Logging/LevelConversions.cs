/*
 * Translates levels in both directions with one switch per direction, turning any value outside
 * the known members into an ArgumentOutOfRangeException. The two enums order severity oppositely,
 * so comparisons such as >= must be made after converting to this library's level, as the sinks
 * do.
 */
using System;

namespace Dordetec.Logging
{
    /// <summary>
    /// Converts between this library's levels (larger is more severe) and the tracing levels used by
    /// the event entries (smaller is more severe).
    /// </summary>
    public static class LevelConversions
    {
        /// <summary>
        /// LogAlways has no own level here and becomes Critical.
        /// </summary>
        public static Interfaces.EventLevel ToDordetecLevel(this System.Diagnostics.Tracing.EventLevel level)
        {
            // LogAlways maps to Critical, so converting it back yields Critical rather than
            // LogAlways; the two conversions round-trip only for the other five levels.
            switch (level)
            {
                case System.Diagnostics.Tracing.EventLevel.LogAlways:
                case System.Diagnostics.Tracing.EventLevel.Critical:
                    return Interfaces.EventLevel.Critical;
                case System.Diagnostics.Tracing.EventLevel.Error:
                    return Interfaces.EventLevel.Error;
                case System.Diagnostics.Tracing.EventLevel.Warning:
                    return Interfaces.EventLevel.Warning;
                case System.Diagnostics.Tracing.EventLevel.Informational:
                    return Interfaces.EventLevel.Informational;
                case System.Diagnostics.Tracing.EventLevel.Verbose:
                    return Interfaces.EventLevel.Verbose;
                default:
                    // Reached by a cast of an undefined number, for example (EventLevel)7.
                    throw new ArgumentOutOfRangeException(nameof(level), level, "Unknown EventLevel");
            }
        }

        /// <summary>
        /// Each member maps to the tracing member of the same name; Logger uses this to store the
        /// level in the entry's schema.
        /// </summary>
        public static System.Diagnostics.Tracing.EventLevel ToEnterpriseLevel(this Interfaces.EventLevel level)
        {
            switch (level)
            {
                case Interfaces.EventLevel.Critical:
                    return System.Diagnostics.Tracing.EventLevel.Critical;
                case Interfaces.EventLevel.Error:
                    return System.Diagnostics.Tracing.EventLevel.Error;
                case Interfaces.EventLevel.Warning:
                    return System.Diagnostics.Tracing.EventLevel.Warning;
                case Interfaces.EventLevel.Informational:
                    return System.Diagnostics.Tracing.EventLevel.Informational;
                case Interfaces.EventLevel.Verbose:
                    return System.Diagnostics.Tracing.EventLevel.Verbose;
                default:
                    throw new ArgumentOutOfRangeException(nameof(level), level, "Unknown EventLevel");
            }
        }
    }
}
