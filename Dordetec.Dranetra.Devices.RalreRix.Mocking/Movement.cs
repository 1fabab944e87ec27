/*
 * Records one immutable move from Start to Stop together with what triggered it.
 */
using static Dordetec.Dranetra.Devices.RalreRix.Data.MovementSource;

namespace Dordetec.Dranetra.Devices.RalreRix.Mocking
{
    using Dordetec.Dranetra.Devices.RalreRix.Data;

    internal readonly struct Movement
    {
        public int Start { get; }
        public int Stop { get; }
        public MovementSource Source { get; }
        /// <summary>
        /// The result is signed, so start 10 and stop 4 give -6.
        /// </summary>
        public int Delta => Stop - Start;

        public Movement(int start, int stop, MovementSource source)
        {
            Start = start;
            Stop = stop;
            Source = source;
        }
    }
}
