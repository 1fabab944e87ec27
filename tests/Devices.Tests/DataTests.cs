/*
 * Checks the data types the controller uses. Length is tested for unit conversion, step arithmetic
 * and comparisons around zero. Temperature is tested for value equality, including NaN, for its
 * invariant-culture text, and for coming back as a Temperature from a Json.NET round trip that
 * writes type names.
 */
using System.Globalization;
using Dranetra.Data;
using Newtonsoft.Json;
using Xunit;

namespace Devices.Tests
{
    public class DataTests
    {
        [Fact]
        public void LengthConvertsAndComputesLikeTheControllerNeeds()
        {
            // With a 0.5 µm step, 2000 steps make 1 mm, and 1000.3 µm / 0.5 µm gives 2000.6 steps.
            // That quotient is compared to 9 decimal places because it is computed in floating
            // point.
            var step = Length.FromMicrons(0.5);
            // State.ConvertToLength / ConvertToSteps
            Assert.Equal(Length.FromMillimeters(1), step * 2000d);
            Assert.Equal(2000.6, Length.FromMicrons(1000.3) / step, 9);
            Assert.Equal(1.5, Length.FromMicrons(1500).Millimeters);
            // AdjustPositionAsync: a negative delta below zero
            var position = Length.FromMicrons(100) + Length.FromMillimeters(-0.2);
            Assert.True(position < Length.Zero);
            // default(Length) equals Length.Zero.
            Assert.True(Length.Zero <= default(Length));
            Assert.False(Length.FromMicrons(1) <= Length.Zero);
        }

        [Fact]
        public void TemperatureHasValueEqualityAndReadableText()
        {
            Assert.Equal(new Temperature(21.5), Temperature.FromCelsiusDegrees(21.5));
            Assert.NotEqual(new Temperature(21.5), new Temperature(21.6));
            // Two NaN temperatures compare equal with ==, unlike two NaN doubles.
            Assert.True(new Temperature(double.NaN) == Temperature.FromCelsiusDegrees(double.NaN));
            Assert.True(double.IsNaN(new Temperature(double.NaN).CelsiusDegrees));
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // The invariant culture fixes the decimal point for the text check, and the
                // caller's culture is restored in finally.
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                Assert.Equal("21.50 °C", new Temperature(21.5).ToString());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TemperatureSurvivesTheTypedJsonRoundTrip()
        {
            // TypeNameHandling.All writes the type name, so the boxed value comes back as a
            // Temperature rather than a JSON object, and value equality then holds.
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
            object boxed = new Temperature(-3.25);
            var json = JsonConvert.SerializeObject(boxed, settings);
            Assert.Equal(boxed, JsonConvert.DeserializeObject(json, settings));
        }
    }
}
