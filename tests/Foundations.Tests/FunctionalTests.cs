/*
 * Checks the functional helpers: Option parsing, binding, equality, defaults and combination. It
 * also covers LINQ query syntax over options, a seeded Scan, regex group extraction and how Result
 * carries failures. Each test builds its own values and shares no state with the others.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Dordetec.Functional;
using Xunit;

namespace Foundations.Tests
{
    public class FunctionalTests
    {
        /// <summary>
        /// Parses, then keeps only values from 0 to 127. "42" gives Some(42). "-1" parses but fails
        /// the range check and becomes None through default. "x" and null never parse.
        /// </summary>
        static Option<int> ParseCurrent(string input) =>
            Parsing.TryParseInt32(input, NumberStyles.Integer, CultureInfo.InvariantCulture)
                .Bind(v => 0 <= v && v <= 127 ? Option.Some(v) : default);

        [Theory]
        [InlineData("42", true, 42)]
        [InlineData("-1", false, 0)]
        [InlineData("x", false, 0)]
        [InlineData(null, false, 0)]
        public void ParsingBindsToOption(string text, bool hasValue, int value)
        {
            var parsed = ParseCurrent(text);

            Assert.Equal(hasValue, parsed.TryGetValue(out var v));
            // Also checks equality: a failed parse must equal default(Option<int>).
            Assert.Equal(hasValue ? Option.Some(value) : default(Option<int>), parsed);
            if (hasValue)
                Assert.Equal(value, v);
            else
                Assert.Throws<InvalidOperationException>(() => parsed.Value);
        }

        [Fact]
        public void OptionKeepsTheRulesCallersUse()
        {
            // default is None; Some may hold null and still has a value.
            Assert.Equal(Option<string>.None, default(Option<string>));
            Assert.True(Option.Some<string>(null).HasValue);
            // Map keeps the option present even when the mapper returns null.
            Assert.True(Option.Some(1.0).Map<double?>(v => null).HasValue);

            // a || b yields the first option holding a value.
            var none = Option<int>.None;
            Assert.Equal(Option.Some(2), none || Option.Some(2));
            Assert.Equal(Option.Some(1), Option.Some(1) || Option.Some(2));

            Assert.Equal("some 3", Option.Some(3).Match(v => "some " + v, () => "none"));
            Assert.Equal("none", none.Match(v => "some " + v, () => "none"));
            Assert.Equal(7, none.WithDefault(7));

            // Query syntax, as the protocol parser uses it, over a dictionary lookup.
            IReadOnlyDictionary<string, int> map = new Dictionary<string, int> { ["a"] = 5 };
            // Both steps must succeed: 5 from the map plus 6 parsed from the string gives
            // Some(11). A missing key makes the whole query None without running the rest.
            var sum = from x in map.TryGetValue("a") from y in "6".TryParseInt32() select x + y;
            Assert.Equal(Option.Some(11), sum);
            Assert.False((from x in map.TryGetValue("b") select x).HasValue);
        }

        [Fact]
        public void SeededScanStartsEachEnumerationFromTheSeed()
        {
            var sums = new[] { 1, 2, 3 }.Scan(0, (acc, x) => acc + x, true);

            Assert.Equal(new[] { 0, 1, 3, 6 }, sums);
            // Enumerating a second time must give the same sums. This shows the accumulator
            // restarts from 0 each time instead of carrying 6 forward, and the true argument puts
            // the seed first.
            Assert.Equal(new[] { 0, 1, 3, 6 }, sums);
        }

        [Fact]
        public void RegexHelpersGiveGroupsOrNone()
        {
            var pattern = new Regex(@"^(?<name>[A-Z]+)=(?<value>\d+)$");

            // The groups come back in the order their names are passed.
            Assert.Equal(Option.Some(Tuple.Create("POS", "12")), pattern.TryMatchGroups("POS=12", "name", "value"));
            Assert.Equal(Option.Some("12"), pattern.TryMatchGroup("POS=12", "value"));
            // The pattern is case-sensitive, so lowercase "pos" does not match and gives None.
            Assert.False(pattern.TryMatchGroup("pos=12", "value").HasValue);
        }

        [Fact]
        public void ResultCarriesFailuresAndCatchesMapperErrors()
        {
            var ok = Result<int, Exception>.FromSuccess(4);
            // TryMap turns the exception thrown by the mapper into the Result's failure instead of
            // letting it escape.
            var failed = ok.TryMap<int, int, Exception>(v => throw new FormatException("bad"));

            Assert.False(failed.IsSuccess);
            Assert.IsType<FormatException>(failed.Failure);

            var binderCalled = false;
            // Bind on a failure never calls the binder and passes the same failure object on.
            var bound = failed.Bind(v => { binderCalled = true; return Result<int, Exception>.FromSuccess(v); });
            Assert.False(binderCalled);
            Assert.Same(failed.Failure, bound.Failure);
            Assert.Throws<FormatException>(() => bound.UnwrapOrThrow());

            Assert.Equal(Result<int, Exception>.FromSuccess(8), ok.Map(v => v * 2));
        }
    }
}
