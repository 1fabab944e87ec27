/*
 * Holds one parsed status line with name, position, state and limit, and builds it from text using
 * an anchored regular expression.
 */
using System.Text.RegularExpressions;
using Dordetec.Functional;
using static Dordetec.Functional.OptionExtensions;

namespace Dordetec.Dranetra.Devices.RalreRix.Protocol
{
    public readonly struct InfoQueryResult
    {
        public string Name { get; }
        public int Position { get; }
        public InnerState State { get; }
        public int Limit { get; }

        public InfoQueryResult(string name, int position, InnerState state, int limit)
        {
            Name = name;
            Position = position;
            State = state;
            Limit = limit;
        }

        public override string ToString() => $"{State} P={Position} L={Limit}";

        /// <summary>
        /// Both ends are anchored and STATE accepts only the four protocol words, e.g. "STATUS
        /// NAME:A;POS:-5;STATE:STOPPED;LIMIT:100" gives Name A, Position -5, State Stopped and
        /// Limit 100.
        /// </summary>
        private static readonly Regex pattern = new Regex(
            @"^STATUS NAME:(?<name>.+);POS:(?<pos>-?\d+);STATE:(?<state>ZEROED|STOPPED|GOING_DOWN|GOING_UP);LIMIT:(?<limit>-?\d+)$",
            RegexOptions.Compiled);

        /// <summary>
        /// Every step must yield a value or the whole result is empty. Groups are read in the order
        /// of the names array, so index 0 is the name and index 2 the state.
        /// </summary>
        public static Option<InfoQueryResult> TryParse(string text) =>
            from groups in pattern.TryMatchGroups(text, new[] {"name", "pos", "state", "limit"})
            from pos in groups[1].TryParseInt32()
            from state in InnerStateExtensions.TryParse(groups[2])
            from limit in groups[3].TryParseInt32()
            select new InfoQueryResult(groups[0], pos, state, limit);
    }
}
