using System;
using System.Collections.Generic;
using System.Linq;

namespace Dordetec.Dranetra.Devices.RalreRix.Data
{
    /// <summary>
    /// What started a logged movement.
    /// </summary>
    public enum MovementSource
    {
        Go,
        Zeroing
    }

    public static class MovementSources
    {
        /// <summary>
        /// The device writes a source as its name in upper case, e.g. "GO" or "ZEROING".
        /// </summary>
        public static IReadOnlyDictionary<string, MovementSource> ProtocolValueMap { get; } =
            Enum.GetValues(typeof(MovementSource))
                .Cast<MovementSource>()
                .ToDictionary(Format);

        public static string Format(MovementSource source) => source.ToString().ToUpperInvariant();
    }
}
