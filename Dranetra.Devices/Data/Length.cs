/*
 * A length stored as a double count of microns, with factories from microns or millimeters,
 * arithmetic, ordering and equality. Every operator works directly on the microns, so the results
 * follow double arithmetic.
 */
using System;
using System.Globalization;

namespace Dranetra.Data
{
    /// <summary>
    /// A length kept in microns; a negative value is a delta.
    /// </summary>
    public struct Length : IEquatable< Length >
    {
        private readonly double microns;

        private Length( double microns )
        {
            this.microns = microns;
        }

        public static Length Zero => default( Length );

        public static Length FromMicrons( double microns ) => new Length( microns );

        /// <summary>
        /// The value is converted to microns on entry, so 1.5 mm is stored as 1500 microns and
        /// Millimeters gives back 1.5.
        /// </summary>
        public static Length FromMillimeters( double millimeters ) => new Length( millimeters * 1000d );

        public double Microns => microns;

        public double Millimeters => microns / 1000d;

        public static Length operator +( Length a, Length b ) => new Length( a.microns + b.microns );

        public static Length operator *( Length a, double factor ) => new Length( a.microns * factor );

        /// <summary>
        /// Gives a plain ratio with no unit. Dividing by Zero gives infinity, or NaN when both
        /// lengths are zero.
        /// </summary>
        public static double operator /( Length a, Length b ) => a.microns / b.microns;

        public static bool operator <( Length a, Length b ) => a.microns < b.microns;

        public static bool operator <=( Length a, Length b ) => a.microns <= b.microns;

        public static bool operator >( Length a, Length b ) => a.microns > b.microns;

        public static bool operator >=( Length a, Length b ) => a.microns >= b.microns;

        /// <summary>
        /// Equality goes through double.Equals, so two NaN lengths compare equal. The ordering
        /// operators return false whenever either side is NaN.
        /// </summary>
        public static bool operator ==( Length a, Length b ) => a.Equals( b );

        public static bool operator !=( Length a, Length b ) => !a.Equals( b );

        public bool Equals( Length other ) => microns.Equals( other.microns );

        public override bool Equals( object obj ) => obj is Length other && Equals( other );

        public override int GetHashCode() => microns.GetHashCode();

        /// <summary>
        /// Prints at most three decimals with trailing zeros dropped, using the current culture, so
        /// 1234.5678 microns shows as "1234.568 µm".
        /// </summary>
        public override string ToString() => microns.ToString( "0.###", CultureInfo.CurrentCulture ) + " µm";
    }
}
