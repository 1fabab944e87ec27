/*
 * Parses one STATUS line into an immutable Summary. The regex must match the whole line and
 * captures twelve fields. TryParse then converts each captured string in turn inside a query over
 * Option; the first field that fails to convert makes the result empty, and no Summary is built.
 * Name keeps the raw captured text.
 */
using System.Text.RegularExpressions;
using Dranetra.Data;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Functional;

namespace Dordetec.Dranetra.Devices.RalreRix.Protocol
{
    /// <summary>
    /// Parsed SUMMARY reply. A struct, so that default(Summary) is usable before the first poll.
    /// A null temperature is a missing sensor (-128 on the wire).
    /// </summary>
    public readonly struct Summary
    {
        public string Name { get; }
        public int Focus { get; }
        public Temperature? FirstSensor { get; }
        public Temperature? SecondSensor { get; }
        public Temperature? AveragingSensor { get; }
        public bool CompensationEnabled { get; }
        /// <summary>
        /// Holds the PWM field's integer wrapped unchanged in PwmLevel.
        /// </summary>
        public PwmLevel Pwm { get; }
        public bool PidEnabled { get; }
        /// <summary>
        /// Unlike the three sensor readings, this is not nullable, because TryParse reads it with
        /// ParseKnownTemperature.
        /// </summary>
        public Temperature PidTarget { get; }
        public int Position { get; }
        public InnerState State { get; }
        public int Limit { get; }

        public Summary(
            string name,
            int focus,
            Temperature? firstSensor,
            Temperature? secondSensor,
            Temperature? averagingSensor,
            bool compensationEnabled,
            PwmLevel pwm,
            bool pidEnabled,
            Temperature pidTarget,
            int position,
            InnerState state,
            int limit)
        {
            Name = name;
            Focus = focus;
            FirstSensor = firstSensor;
            SecondSensor = secondSensor;
            AveragingSensor = averagingSensor;
            CompensationEnabled = compensationEnabled;
            Pwm = pwm;
            PidEnabled = pidEnabled;
            PidTarget = pidTarget;
            Position = position;
            State = state;
            Limit = limit;
        }

        /// <summary>
        /// Compact one-line form for logs; a missing sensor prints as empty text after its label,
        /// e.g. "T1=".
        /// </summary>
        public override string ToString() =>
            $"{State} P={Position} L={Limit} N={Name} F={Focus} T0={FirstSensor} T1={SecondSensor} TA={AveragingSensor} TC={CompensationEnabled} PWM={Pwm} PID={PidEnabled} PT={PidTarget}";

        /// <summary>
        /// The fields come in a fixed order, separated by ';', so a name containing ';' does not
        /// match.
        /// </summary>
        private static readonly Regex pattern = new Regex(
            @"^STATUS NAME:(?<name>[^;]*);FOCUS:(?<focus>[^;]*);TEMP0:(?<temp0>[^;]*);TEMP1:(?<temp1>[^;]*);TEMP_AVG:(?<tempAvg>[^;]*);TCOMP:(?<tcomp>[^;]*);PWM:(?<pwm>[^;]*);PID_CTRL:(?<pid>[^;]*);PID_TARGET:(?<pidTarget>[^;]*);POS:(?<pos>[^;]*);STATE:(?<state>[^;]*);LIMIT:(?<limit>[^;]*)$",
            RegexOptions.Compiled);

        /// <summary>
        /// The indices in TryParse follow this order. Adding or moving a field means changing the
        /// pattern, this array and every index together.
        /// </summary>
        private static readonly string[] groupNames =
            {"name", "focus", "temp0", "temp1", "tempAvg", "tcomp", "pwm", "pid", "pidTarget", "pos", "state", "limit"};

        /// <summary>
        /// Each from clause runs only when the one before it produced a value. Because [^;]* also
        /// matches nothing, a line such as "FOCUS:;" passes the regex, and then ParseInt on the
        /// empty focus text decides the result. If that text is not an integer, the query stops at
        /// groups[1] and returns an empty Option.
        /// </summary>
        public static Option<Summary> TryParse(string text) =>
            from groups in pattern.TryMatchGroups(text, groupNames)
            from focus in groups[1].ParseInt()
            from temp0 in groups[2].ParseTemperature()
            from temp1 in groups[3].ParseTemperature()
            from tempAvg in groups[4].ParseTemperature()
            from compensation in groups[5].ParseBool()
            from pwm in groups[6].ParseInt()
            from pid in groups[7].ParseBool()
            from pidTarget in groups[8].ParseKnownTemperature()
            from position in groups[9].ParseInt()
            from state in InnerStateExtensions.TryParse(groups[10])
            from limit in groups[11].ParseInt()
            select new Summary(groups[0], focus, temp0, temp1, tempAvg, compensation, new PwmLevel(pwm), pid, pidTarget, position, state, limit);
    }
}
