using System;
using System.Globalization;

namespace Dordetec.Dranetra.Devices.RalreRix.Data
{
    /// <summary>
    /// Raw digital potentiometer value (the device accepts 0..127). The ctor parameter is named
    /// after the property so JSON can rebuild the value.
    /// </summary>
    public readonly struct PotentiometerSetting : IEquatable<PotentiometerSetting>
    {
        public PotentiometerSetting(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public bool Equals(PotentiometerSetting other) => Value == other.Value;

        public override bool Equals(object obj) => obj is PotentiometerSetting other && Equals(other);

        public override int GetHashCode() => Value;

        public override string ToString() => Value.ToString(CultureInfo.CurrentCulture);
    }
}
