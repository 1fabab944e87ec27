using System;
using System.Globalization;

namespace Dordetec.Dranetra.Devices.RalreRix.Data
{
    /// <summary>
    /// Display backlight level in percent. The ctor parameter is named after the property so JSON can rebuild the value.
    /// </summary>
    public readonly struct IlluminationLevel : IEquatable<IlluminationLevel>
    {
        public IlluminationLevel(int percent)
        {
            Percent = percent;
        }

        public int Percent { get; }

        public bool Equals(IlluminationLevel other) => Percent == other.Percent;

        public override bool Equals(object obj) => obj is IlluminationLevel other && Equals(other);

        public override int GetHashCode() => Percent;

        public override string ToString() => Percent.ToString(CultureInfo.CurrentCulture) + "%";
    }
}
