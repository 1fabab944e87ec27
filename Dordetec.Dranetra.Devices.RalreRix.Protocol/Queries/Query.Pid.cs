/*
 * Declares the PID-related device variables as shared VariableHandler instances. Each one pairs a
 * variable name with how a value is written into a SET command and read back from a STATUS reply.
 * Source and ambient-sensor values travel as integer codes, booleans as 1 or 0, and temperatures
 * as Celsius with two decimals.
 */
using Dranetra.Data;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Functional;
using static Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries.Query;
using static Dordetec.Functional.Parsing;

namespace Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries
{
    public static partial class Query
    {
        public static class Pid
        {
            /// <summary>
            /// The source is written as its enum's integer value and is read back only for codes 0,
            /// 1 and 2.
            /// </summary>
            public static readonly VariableHandler<TemperatureSource> PidSourceHandler = new VariableHandler<TemperatureSource>("PID_SENSOR", s => FormatInt((int) s), ParseTemperatureSource);

            public static readonly VariableHandler<bool> PidEnabledHandler = new VariableHandler<bool>("PID_CTRL", FormatBool, Parsing.ParseBool);

            public static readonly VariableHandler<global::Dranetra.Data.Temperature> PidTargetHandler = new VariableHandler<global::Dranetra.Data.Temperature>("PID_TARGET", FormatTemperature, Parsing.ParseKnownTemperature);

            public static readonly VariableHandler<PwmLevel> PwmHandler = new VariableHandler<PwmLevel>("PWM", v => FormatInt(v.Percent), ParsePwm);

            public static readonly VariableHandler<TemperatureSensor> AmbientSensorHandler = new VariableHandler<TemperatureSensor>("AMBIENT_SENSOR", FormatSensor, ParseSensor);

            public static readonly VariableHandler<bool> AutoDewEnabledHandler = new VariableHandler<bool>("AUTO_DEW", FormatBool, Parsing.ParseBool);

            public static readonly VariableHandler<global::Dranetra.Data.Temperature> PidDewOffset = new VariableHandler<global::Dranetra.Data.Temperature>("PID_DEW_OFS", FormatTemperature, Parsing.ParseKnownTemperature);
            /// <summary>
            /// Accepts any integer text with no range check here; "75" yields a PwmLevel built from
            /// 75, while "abc" yields None.
            /// </summary>
            private static Option<PwmLevel> ParsePwm(string input) => input.TryParseInt32().Map(i => new PwmLevel(i));
        }
    }
}
