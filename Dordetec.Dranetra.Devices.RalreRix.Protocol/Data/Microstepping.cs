using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Dordetec.Dranetra.Devices.RalreRix.Data
{
    /// <summary>
    /// Motor microstepping (microsteps per full step). The ctor parameter is named after the
    /// property so JSON can rebuild the value.
    /// </summary>
    public readonly struct Microstepping : IEquatable<Microstepping>
    {
        /// <summary>
        /// Powers of two from 1 to 256.
        /// </summary>
        public static IReadOnlyList<int> AllowedValues { get; } =
            Enumerable.Range(0, 9).Select(i => 1 << i).ToList().AsReadOnly();

        public Microstepping(int value)
        {
            Value = value;
        }

        public int Value { get; }

        /// <summary>
        /// Null for a value outside <see cref="AllowedValues"/>.
        /// </summary>
        public static Microstepping? TryCreate(int value) =>
            AllowedValues.Contains(value) ? new Microstepping(value) : (Microstepping?) null;

        public bool Equals(Microstepping other) => Value == other.Value;

        public override bool Equals(object obj) => obj is Microstepping other && Equals(other);

        public override int GetHashCode() => Value;

        public override string ToString() => Value.ToString(CultureInfo.CurrentCulture);
    }
}
