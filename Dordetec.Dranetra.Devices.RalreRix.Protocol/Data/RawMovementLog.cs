using Dranetra.Data;

namespace Dordetec.Dranetra.Devices.RalreRix.Data
{
    /// <summary>
    /// One movement row as the device logs it. A null temperature is a missing sensor (-128 on the
    /// wire). ElapsedMilliseconds counts from the previous fetch of the log.
    /// </summary>
    public class RawMovementLog
    {
        public uint Number { get; }

        public uint ElapsedMilliseconds { get; }

        /// <summary>
        /// Stop minus Start.
        /// </summary>
        public int Delta { get; }

        public int Start { get; }

        public int Stop { get; }

        public Temperature? FirstSensor { get; }

        public Temperature? SecondSensor { get; }

        public Temperature? AverageSensor { get; }

        public MovementSource MovementSource { get; }

        public string RawLine { get; }

        public RawMovementLog(
            uint number,
            uint elapsedMilliseconds,
            int delta,
            int start,
            int stop,
            Temperature? firstSensor,
            Temperature? secondSensor,
            Temperature? averageSensor,
            MovementSource movementSource,
            string rawLine)
        {
            Number = number;
            ElapsedMilliseconds = elapsedMilliseconds;
            Delta = delta;
            Start = start;
            Stop = stop;
            FirstSensor = firstSensor;
            SecondSensor = secondSensor;
            AverageSensor = averageSensor;
            MovementSource = movementSource;
            RawLine = rawLine;
        }
    }
}
