/*
 * String and Regex extension methods that return framework try-parse and regex match results as
 * Option values, replacing the bool-plus-out-parameter and Match.Success checks. Each parser
 * returns Some of the parsed value when TryParse succeeds and None otherwise. Each regex helper
 * runs Match once and returns None when the whole pattern fails; otherwise it returns the full
 * match text or the named group values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dordetec.Functional
{
    public static class Parsing
    {
        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any casing, with surrounding whitespace
        /// allowed, and null text yields None.
        /// </summary>
        public static Option<bool> TryParseBoolean(this string text) =>
            bool.TryParse(text, out var value)
                ? Option.Some(value)
                : Option<bool>.None;

        public static Option<int> TryParseInt32(this string text) =>
            Int32.TryParse(text, out var value)
                ? Option.Some(value)
                : Option<int>.None;

        /// <summary>
        /// Style and provider are passed straight through to TryParse, which allows choices such as
        /// NumberStyles.HexNumber or a fixed culture.
        /// </summary>
        public static Option<int> TryParseInt32(
            this string text,
            System.Globalization.NumberStyles style,
            IFormatProvider formatProvider) =>
            Int32.TryParse(text, style, formatProvider, out var value)
                ? Option.Some(value)
                : Option<int>.None;

        /// <summary>
        /// Without a provider, parsing follows the current culture, so text like "1.5" can be read
        /// differently on a machine whose decimal separator is a comma; pass
        /// CultureInfo.InvariantCulture to the overload below for fixed behavior.
        /// </summary>
        public static Option<double> TryParseDouble(this string text) =>
            double.TryParse(text, out var value)
                ? Option.Some(value)
                : Option<double>.None;

        public static Option<double> TryParseDouble(
            this string text,
            System.Globalization.NumberStyles style,
            IFormatProvider formatProvider) =>
            double.TryParse(text, style, formatProvider, out var value)
                ? Option.Some(value)
                : Option<double>.None;

        /// <summary>
        /// Matches the pattern of the RegEx within the given text.
        /// </summary>
        public static Option<Match> TryMatch(this Regex regex, string text)
        {
            // Regex.Match throws ArgumentNullException when text is null rather than returning
            // None.
            var match = regex.Match(text);

            return match.Success
                ? Option.Some(match)
                : Option<Match>.None;
        }
            

        /// <summary>
        /// Matches the pattern of the RegEx within the given text, and
        /// returns the match (of the entire RegEx).
        /// </summary>
        public static Option<string> TryMatchText(this Regex regex, string text) =>
            regex.Match(text) is var match && match.Success
                ? Option.Some(match.Value)
                : Option<string>.None;

        /// <summary>
        /// Only overall match success is checked, so a named group that took no part in the match,
        /// or a name absent from the pattern, still produces Some.
        /// </summary>
        public static Option<string> TryMatchGroup(
            this Regex regex,
            string text,
            string groupName) =>
            regex.Match(text) is var match && match.Success
                ? Option.Some(match.Groups[groupName].Value)
                : Option<string>.None;

        /// <summary>
        /// Each group's Value is read once into a value tuple, which is then converted to a
        /// System.Tuple for the Option.
        /// </summary>
        public static Option<Tuple<string, string>> TryMatchGroups(
            this Regex regex,
            string text,
            string groupName1,
            string groupName2) =>
            regex.Match(text) is var match && match.Success
                ? (match.Groups[groupName1].Value, match.Groups[groupName2].Value)
                    is var t
                    ? Option.Some(Tuple.Create(t.Item1, t.Item2))
                    : default
                : Option<Tuple<string, string>>.None;

        public static Option<Tuple<string, string, string>> TryMatchGroups(
            this Regex regex,
            string text,
            string groupName1,
            string groupName2,
            string groupName3) =>
            regex.Match(text) is var match && match.Success
                ? (match.Groups[groupName1].Value, match.Groups[groupName2].Value, match.Groups[groupName3].Value)
                    is var t
                    ? Option.Some(Tuple.Create(t.Item1, t.Item2, t.Item3))
                    : default
                : Option<Tuple<string, string, string>>.None;

        /// <summary>
        /// Values follow the order of groupNames, including any duplicates, and ToList reads them
        /// eagerly so the returned list does not query the match again.
        /// </summary>
        public static Option<IReadOnlyList<string>> TryMatchGroups(
            this Regex regex,
            string text,
            IReadOnlyList<string> groupNames) =>
            regex.Match(text) is var match && match.Success
                ? Option.Some<IReadOnlyList<string>>(groupNames.Select(name => match.Groups[name].Value).ToList())
                : Option<IReadOnlyList<string>>.None;
    }
}
