using System;
using System.Globalization;

namespace Dranetra.Data
{
    /// <summary>
    /// A temperature, or a temperature delta or offset, in degrees Celsius; may be NaN.
    /// The ctor parameter is named after the property so JSON can rebuild the value.
    /// </summary>
    public struct Temperature : IEquatable< Temperature >
    {
        public Temperature( double celsiusDegrees )
        {
            CelsiusDegrees = celsiusDegrees;
        }

        public static Temperature FromCelsiusDegrees( double celsiusDegrees ) => new Temperature( celsiusDegrees );

        public double CelsiusDegrees { get; }

        public static bool operator ==( Temperature a, Temperature b ) => a.Equals( b );

        public static bool operator !=( Temperature a, Temperature b ) => !a.Equals( b );

        public bool Equals( Temperature other ) => CelsiusDegrees.Equals( other.CelsiusDegrees );

        public override bool Equals( object obj ) => obj is Temperature other && Equals( other );

        public override int GetHashCode() => CelsiusDegrees.GetHashCode();

        public override string ToString() => CelsiusDegrees.ToString( "F2", CultureInfo.CurrentCulture ) + " °C";
    }
}
