using System;
using System.Globalization;

namespace Dordetec.Dranetra.Devices.RalreRix.Data
{
    /// <summary>
    /// Heater output level in percent. The ctor parameter is named after the property so JSON can rebuild the value.
    /// </summary>
    public readonly struct PwmLevel : IEquatable<PwmLevel>
    {
        public PwmLevel(int percent)
        {
            Percent = percent;
        }

        public int Percent { get; }

        public bool Equals(PwmLevel other) => Percent == other.Percent;

        public override bool Equals(object obj) => obj is PwmLevel other && Equals(other);

        public override int GetHashCode() => Percent;

        public override string ToString() => Percent.ToString(CultureInfo.CurrentCulture) + "%";
    }
}
