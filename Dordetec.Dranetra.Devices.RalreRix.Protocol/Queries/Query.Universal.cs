/*
 * Builds the shared catalogue of device queries. It covers fixed commands such as reset, stop and
 * zeroing, parameterised commands such as GO and SET, and one VariableHandler per device variable,
 * grouped into the Motor, Position and Temperature classes. The helpers here convert typed values
 * into the command text the device expects and parse reply text back, returning None for anything
 * outside the accepted forms. All instances are created once in static fields and reused, so the
 * same query object can be sent many times.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Dranetra.Data;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Functional;


namespace Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries
{
    public static partial class Query
    {
        /// <summary>
        /// Matches a status reply with or without a leading $ and splits it into name and value at
        /// the last colon, because the name group is greedy. For example, "$STATUS POS:1200" gives
        /// name "POS" and value "1200"; an empty value is allowed.
        /// </summary>
        internal static readonly Regex SimpleGetQuery = new Regex(@"^\$?STATUS (?<name>.+):(?<value>.*)$", RegexOptions.Compiled);
        /// <summary>
        /// Lists the characters a device name may not contain, in addition to the printable-ASCII
        /// rule in FormatName.
        /// </summary>
        private static readonly IReadOnlyCollection<char> illegalNameCharacters = new HashSet<char>{'$', ':', '*'};

        /// <summary>
        /// The caller chooses whether CRC_ENABLE is sent with or without a checksum.
        /// </summary>
        public static OkQuery GetEnableCrcQuery(bool addChecksum) => new OkQuery("CRC_ENABLE", addChecksum);

        public static readonly VariableHandler<string> NameHandler = new VariableHandler<string>("NAME", FormatName, Option.Some);

        /// <summary>
        /// Builds the same SET text as VariableHandler, always with a checksum; for example,
        /// ("POS", "500") sends "SET POS:500".
        /// </summary>
        private static OkQuery GetSetterQuery(string name, string value) => new OkQuery($"SET {name}:{value}");

        /// <summary>
        /// Rejects any character below space or above tilde, and any of $ : *, since those mark the
        /// message start, the name/value split and the checksum. "Scope 1" passes, while "A:B"
        /// throws ArgumentException.
        /// </summary>
        private static string FormatName(string name) => name.Any(ch => ch < ' ' || ch > '~' || illegalNameCharacters.Contains(ch)) ? throw new ArgumentException($"Illegal name: {name}.") : name;

        /// <summary>
        /// NaN is refused because it has no two-decimal form; 21.456 °C becomes "21.46" whatever
        /// the current culture.
        /// </summary>
        private static string FormatTemperature(global::Dranetra.Data.Temperature value) => double.IsNaN(value.CelsiusDegrees) ? throw new ArgumentException("Could not format NaN temperature.", nameof(value)) : value.CelsiusDegrees.ToString("F2", CultureInfo.InvariantCulture);

        private static string FormatInt(int value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Rounds to whole milliseconds; for example, 1.5 s gives "1500" and 0.0006 s gives "1".
        /// </summary>
        private static string FormatMilliseconds(TimeSpan span) => ((int) Math.Round(span.TotalMilliseconds)).ToString();

        private static string FormatBool(bool value) => value ? "1" : "0";

        private static string FormatSensor(TemperatureSensor sensor) => FormatInt((int) sensor);

        /// <summary>
        /// Maps codes 0, 1 and 2 to the three sources; any other integer, or non-numeric text,
        /// yields None.
        /// </summary>
        private static Option<TemperatureSource> ParseTemperatureSource(string input) => Dordetec.Functional.Parsing.TryParseInt32(input).Bind(i =>
        {
            switch(i) {
                case 0: return Option.Some(TemperatureSource.FirstSensor);
                case 1: return Option.Some(TemperatureSource.SecondSensor);
                case 2: return Option.Some(TemperatureSource.AverageSensor);
                default: return default;
            }
        });

        /// <summary>
        /// Accepts only codes 0 and 1, so the average source has no sensor counterpart here.
        /// </summary>
        private static Option<TemperatureSensor> ParseSensor(string input) => Dordetec.Functional.Parsing.TryParseInt32(input).Bind(i =>
        {
            switch (i) {
                case 0: return Option.Some(TemperatureSensor.FirstSensor);
                case 1: return Option.Some(TemperatureSensor.SecondSensor);
                default: return default;
            }
        });

        public static readonly InfoQuery InfoQuery = new InfoQuery();

        public static readonly SummaryQuery SummaryQuery = new SummaryQuery();

        public static readonly OkQuery ResetQuery = new OkQuery("RESET", true);

        /// <summary>
        /// The backlight level travels as a plain percent integer; "40" becomes
        /// IlluminationLevel(40).
        /// </summary>
        public static readonly VariableHandler<IlluminationLevel> IlluminationHandler = new VariableHandler<IlluminationLevel>("BKLGT", v => v.Percent.ToString(), t => Dordetec.Functional.Parsing.TryParseInt32(t).Map(i => new IlluminationLevel(i)));

        /// <summary>
        /// Wraps the parsed logs in Some unconditionally, so a MOVEMENTS reply is accepted whenever
        /// the name matches, and its content is left to ParseMovementLogs.
        /// </summary>
        public static readonly Query<IReadOnlyList<RawMovementLog>> MovementLogsQuery = new SimpleGetterQuery<IReadOnlyList<RawMovementLog>>("MOVEMENTS", text => Option.Some(Parsing.ParseMovementLogs(text)));

        public static class Motor
        {
            public static readonly VariableHandler<PotentiometerSetting> MoveCurrentHandler = new VariableHandler<PotentiometerSetting>("CURRENT_MOVE", FormatCurrent, ParseCurrent);

            public static readonly VariableHandler<PotentiometerSetting> HoldCurrentHandler = new VariableHandler<PotentiometerSetting>("CURRENT_HOLD", FormatCurrent, ParseCurrent);

            public static readonly VariableHandler<PotentiometerSetting> RcxHandler = new VariableHandler<PotentiometerSetting>("RCX", FormatCurrent, ParseCurrent);

            public static readonly VariableHandler<Microstepping> MicrosteppingHandler = new VariableHandler<Microstepping>("MSTEP" , v => v.Value.ToString(CultureInfo.InvariantCulture), ParseMicrostepping);

            public static readonly VariableHandler<int> JogStepsHandler = new VariableHandler<int>("JOGSTEPS", FormatInt, Parsing.ParseInt);

            public static VariableHandler<int> SingleStepsHandler = new VariableHandler<int>( "SINGLESTEPS", FormatInt, Parsing.ParseInt);

            /// <summary>
            /// Currents are potentiometer steps limited to 0..127; "128" or "-1" yields None, and
            /// the reply is not accepted.
            /// </summary>
            private static Option<PotentiometerSetting> ParseCurrent(string input) => Dordetec.Functional.Parsing.TryParseInt32(input).Bind(v => 0 <= v && v <= 127 ? Option.Some(new PotentiometerSetting(v)) : default);

            private static string FormatCurrent(PotentiometerSetting current) => current.Value.ToString();

            /// <summary>
            /// Microstepping.TryCreate decides which integers are valid, and its result is
            /// converted to an Option.
            /// </summary>
            private static Option<Microstepping> ParseMicrostepping(string text) => Dordetec.Functional.Parsing.TryParseInt32(text).Bind(v => Microstepping.TryCreate(v).ToOption());
        }

        public static class Position
        {
            public static readonly OkQuery StopQuery = new OkQuery("STOP", true);

            public static readonly OkQuery ZeroingQuery = new OkQuery("ZEROING", true);

            /// <summary>
            /// GO carries the target position as a raw integer; GetGoQuery(3000) sends "GO 3000"
            /// with a checksum.
            /// </summary>
            public static OkQuery GetGoQuery(int position) => new OkQuery($"GO {position}");

            public static IQuery<int> PositionGetter = new SimpleGetterQuery<int>("POS", Parsing.ParseInt);

            /// <summary>
            /// Writes POS directly as SET POS:&lt;value&gt;, separately from the GO movement
            /// command.
            /// </summary>
            public static OkQuery GetPositionSetter(int position) => GetSetterQuery("POS", position.ToString());

            public static readonly VariableHandler<int> LimitHandler = new VariableHandler<int>("LIMIT", FormatInt, Parsing.ParseInt);

            public static readonly VariableHandler<bool> EndstopHandler = new VariableHandler<bool>("USE_ENDSTOP", FormatBool, Parsing.ParseBool);

            public static readonly VariableHandler<Length> ResolutionHandler = new VariableHandler<Length>("RESOLUTION", FormatResolution, ParseResolution);

            public static readonly VariableHandler<int> FocusHandler = new VariableHandler<int>("FOCUS", FormatInt, Parsing.ParseInt);

            public static readonly VariableHandler<bool> UpDownKeysFlippedHandler = new VariableHandler<bool>("FLIP_KEYS", FormatBool, Parsing.ParseBool);

            /// <summary>
            /// Resolution is exchanged in microns; a Length of 2.5 µm is written as "2.5".
            /// </summary>
            private static string FormatResolution(Length length) => length.Microns.ToString(CultureInfo.InvariantCulture);

            private static Option<Length> ParseResolution(string input) => Dordetec.Functional.Parsing.TryParseDouble(input, NumberStyles.Float, CultureInfo.InvariantCulture).Map(Length.FromMicrons);
        }

        public static class Temperature
        {
            public static IQuery<global::Dranetra.Data.Temperature?> GetTemperatureGetter(TemperatureSource source)
            {
                // The three branches yield the variable names TEMP0, TEMP1 and TEMP_AVG.
                var sensor = source.Match(() => "0", () => "1", () => "_AVG");
                // A reply of -128.0 becomes Some(null), so the caller gets no temperature while
                // the reply still counts as parsed; unparsable text gives None, and "23.5" becomes
                // 23.5 °C.
                return new SimpleGetterQuery<global::Dranetra.Data.Temperature?>($"TEMP{sensor}", input => Dordetec.Functional.Parsing.TryParseDouble(input, NumberStyles.Float, CultureInfo.InvariantCulture).Map<global::Dranetra.Data.Temperature?>(v => v == -128.0 ? default(global::Dranetra.Data.Temperature?) : global::Dranetra.Data.Temperature.FromCelsiusDegrees(v)));
            }

            public static readonly VariableHandler<global::Dranetra.Data.Temperature> FirstSensorOffsetHandler = new VariableHandler<global::Dranetra.Data.Temperature>("TEMP0_OFS", FormatTemperature, Parsing.ParseKnownTemperature);

            public static readonly VariableHandler<global::Dranetra.Data.Temperature> SecondSensorOffsetHandler = new VariableHandler<global::Dranetra.Data.Temperature>("TEMP1_OFS", FormatTemperature, Parsing.ParseKnownTemperature);

            public static class Compensation
            {
                public static readonly VariableHandler<TemperatureSource> TemperatureCompensationSourceHandler = new VariableHandler<TemperatureSource>("TCOMP_SENSOR", v => FormatInt((int) v), ParseTemperatureSource);

                /// <summary>
                /// The factor is sent with two decimals, so 1.234 is written as "1.23"; reading
                /// accepts any invariant-culture number.
                /// </summary>
                public static readonly VariableHandler<double> TemperatureCompensationFactorHandler = new VariableHandler<double>( "TCOMP_FACTOR", f => f.ToString("F2", CultureInfo.InvariantCulture), v => Dordetec.Functional.Parsing.TryParseDouble(v, NumberStyles.Float, CultureInfo.InvariantCulture));

                /// <summary>
                /// The period is exchanged as whole milliseconds; a reply of "500" becomes a
                /// half-second TimeSpan.
                /// </summary>
                public static readonly VariableHandler<TimeSpan> TemperatureCompensationPeriodHandler = new VariableHandler<TimeSpan>("TCOMP_PERIOD", FormatMilliseconds, t => Dordetec.Functional.Parsing.TryParseInt32(t).Map(ms => TimeSpan.FromMilliseconds(ms)));

                public static readonly VariableHandler<global::Dranetra.Data.Temperature> TemperatureCompensationDeltaHandler = new VariableHandler<global::Dranetra.Data.Temperature>("TCOMP_DELTA", FormatTemperature, Parsing.ParseKnownTemperature);

                public static readonly VariableHandler<bool> TemperatureCompensationEnabledHandler = new VariableHandler<bool>("TCOMP", FormatBool, Parsing.ParseBool);

                public static readonly VariableHandler<bool> TemperatureCompensationPausedHandler = new VariableHandler<bool>("TCOMP_PAUSE", FormatBool, Parsing.ParseBool);
            }
        }
    }
}
