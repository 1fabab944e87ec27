/*
 * Converts protocol text fields into typed values using the invariant culture, and assembles
 * movement log records from comma-separated columns. Text holding several logs is split on
 * semicolons and each piece is parsed on its own, so a piece that fails is dropped without
 * aborting the rest.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dranetra.Data;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Functional;
using static Dordetec.Functional.DictionaryExtensions;
using static Dordetec.Functional.OptionExtensions;
using static Dordetec.Functional.Parsing;

namespace Dordetec.Dranetra.Devices.RalreRix.Protocol
{
    internal static class Parsing
    {
        public static readonly CultureInfo Culture = CultureInfo.InvariantCulture;
        private const int movementColumnsCount = 9;

        private static readonly char[] movementColumnSeparators = {','}, movementLogsSeparators = {';'};

        /// <summary>
        /// A reading of exactly -128.0 is returned as a present option holding null, which callers
        /// can tell apart from non-numeric text, which gives an empty option.
        /// </summary>
        public static Option<Temperature?> ParseTemperature(this string text) =>
            text.TryParseDouble(NumberStyles.Float, Culture).Map(value => 
                value.Equals(-128.0) ? (Temperature?) null : Temperature.FromCelsiusDegrees(value));

        /// <summary>
        /// Unlike ParseTemperature, this keeps -128.0 as an ordinary reading.
        /// </summary>
        public static Option<Temperature> ParseKnownTemperature(this string text) =>
            text.TryParseDouble(NumberStyles.Float, Culture).Map(Temperature.FromCelsiusDegrees);

        /// <summary>
        /// Only the exact strings "0" and "1" are accepted.
        /// </summary>
        public static Option<bool> ParseBool(this string text)
        {
            switch (text)
            {
                case "0":
                    return Option.Some(false);

                case "1":
                    return Option.Some(true);

                default:
                    return default(Option<bool>);
            }
        }

        public static Option<int> ParseInt(this string text) => text.TryParseInt32(NumberStyles.Integer, Culture);

        public static Option<uint> ParseUInt(this string text)
        {
            if (!uint.TryParse(text, NumberStyles.Integer, Culture, out var value))
                return default(Option<uint>);

            return Option.Some(value);
        }

        public static Option<RawMovementLog> ParseMovementLog(string text)
        {
            // Empty entries are removed, so "1,,2" yields two columns. A record with an empty
            // field therefore fails the count check below rather than a field parse.
            var columns = text.Split(movementColumnSeparators, StringSplitOptions.RemoveEmptyEntries);

            if (columns.Length != movementColumnsCount)
                return default(Option<RawMovementLog>);

            // The columns in order are two unsigned values (number, elapsed), three signed
            // integers, three temperatures that may each be null, and a source token looked up in
            // MovementSources.ProtocolValueMap. The original text is kept on the record.
            return from number in ParseUInt(columns[0])
                from elapsed in ParseUInt(columns[1])
                from delta in ParseInt(columns[2])
                from start in ParseInt(columns[3])
                from stop in ParseInt(columns[4])
                from temp1 in ParseTemperature(columns[5])
                from temp2 in ParseTemperature(columns[6])
                from tempAvg in ParseTemperature(columns[7])
                from source in MovementSources.ProtocolValueMap.TryGetValue(columns[8])
                select new RawMovementLog(
                    number,
                    elapsed,
                    delta,
                    start,
                    stop,
                    temp1,
                    temp2,
                    tempAvg,
                    source, 
                    text);
        }

        /// <summary>
        /// Choose keeps only the entries that parse, so malformed entries simply leave no record.
        /// </summary>
        public static IReadOnlyList<RawMovementLog> ParseMovementLogs(string text) =>
            text.Split(movementLogsSeparators, StringSplitOptions.RemoveEmptyEntries)
                .Choose(ParseMovementLog)
                .ToList();
    }
}
