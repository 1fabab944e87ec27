/*
 * Converts InnerState to and from the protocol words ZEROED, STOPPED, GOING_UP and GOING_DOWN, and
 * tells whether a state means motion. TryParse and ToProtocolRepresentation are inverses for those
 * four states.
 */
using System;
using Dordetec.Functional;

namespace Dordetec.Dranetra.Devices.RalreRix.Protocol
{
    public static class InnerStateExtensions
    {
        /// <summary>
        /// Matching is exact and case sensitive, so any other text, including "stopped", gives an
        /// empty option.
        /// </summary>
        public static Option<InnerState> TryParse(string text)
        {
            switch (text)
            {
                case "ZEROED":
                    return Option.Some(InnerState.Zeroed);

                case "GOING_DOWN":
                    return Option.Some(InnerState.GoingDown);

                case "GOING_UP":
                    return Option.Some(InnerState.GoingUp);

                case "STOPPED":
                    return Option.Some(InnerState.Stopped);

                default:
                    return default(Option<InnerState>);
            }
        }

        /// <summary>
        /// True for every value other than Stopped and Zeroed, so GoingUp and GoingDown count as
        /// moving.
        /// </summary>
        public static bool IsMoving(this InnerState state) =>
            state != InnerState.Stopped
            && state != InnerState.Zeroed;

        public static string ToProtocolRepresentation(this InnerState state)
        {
            switch (state)
            {
                case InnerState.Stopped:
                    return "STOPPED";

                case InnerState.GoingUp:
                    return "GOING_UP";

                case InnerState.GoingDown:
                    return "GOING_DOWN";

                case InnerState.Zeroed:
                    return "ZEROED";

                // Any value outside the four named states throws instead of producing text.
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}
