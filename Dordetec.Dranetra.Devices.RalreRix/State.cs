using System;
using Dordetec.Dranetra.Devices.RalreRix.Protocol;

using Length = Dranetra.Data.Length;


namespace Dordetec.Dranetra.Devices.RalreRix
{

    /// <summary>
    ///   The subset of Summary used to make some device calculation that are not mirrored in the controller
    ///   (we don't want to query the controller every time).
    /// </summary>
    internal readonly struct State
    {
        public Summary Summary { get; }

        /// <summary>
        ///   The step length of a Steel-drive focuser tells how long in micrometres one step is.
        ///   This property is detected at the start and is actually not mirrored from device.
        ///   If changed, its only effect is in conversion from and to length - the current position and limit will
        ///   be equal and they will both be moved by the change (while the change itself is not contraversial).
        /// </summary>
        public Length StepLength { get; }


        /// <summary>
        /// Position and Limit are stored in steps and converted with the current StepLength, so
        /// changing StepLength rescales both.
        /// </summary>
        public Length Position => ConvertToLength(Summary.Position);
        public Length Limit => ConvertToLength(Summary.Limit);


        public State(Summary summary, Length stepLength)
        {
            Summary = summary;
            StepLength = stepLength;
        }

        public Length ConvertToLength(int steps)
        {
            // E.g. a 0.5 µm step length and 2000 steps give 1000 µm.
            return StepLength * steps;
        }

        public int ConvertToSteps(Length length)
        {
            // Rounds to the nearest whole step, e.g. 1000.3 µm at 0.5 µm per step gives 2000.6,
            // stored as 2001; the cast overflows for lengths beyond the int range.
            return (int)Math.Round(length / StepLength);
        }
    }

}
