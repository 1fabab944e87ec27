/*
 * A transport form of MovementLog holding its reference time and each row as its raw text line.
 * FromLog keeps only the RawLine of every row, and ToLog parses each line back into a
 * RawMovementLog, so both ends only need to agree on the line format.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using System.Linq;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dranetra.Data;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    public class MovementLogDto
    {
        private static readonly char[] movementColumnSeparators = new[] { ',' };
        private const int movementColumnsCount = 9;

        public DateTimeOffset ReferenceTime { get; }

        public string[] Logs { get; }

        [JsonConstructor]
        public MovementLogDto(DateTimeOffset referenceTime, string[] logs)
        {
            this.ReferenceTime = referenceTime;
            this.Logs = logs;
        }

        public static MovementLogDto FromLog(MovementLog log)
        {
            return new MovementLogDto(log.ReferenceTime, log.RawLogs.Select(l => l.RawLine).ToArray());
        }

        private static RawMovementLog Parse(string text)
        {
            // Empty entries are dropped before counting, so "1,,2" yields two fields; a line must
            // still have exactly nine non-empty fields.
            var splitText = text.Split(movementColumnSeparators, StringSplitOptions.RemoveEmptyEntries);
            if (splitText.Length != movementColumnsCount)
                throw new Exception($"Expected {movementColumnsCount}, got {splitText.Length}. Actual line: {text}");
            // Columns 0 and 1 parse as uint, 2 to 4 as int, 5 to 7 as sensor temperatures, and 8
            // through the MovementSources.ProtocolValueMap lookup; the line itself is passed last
            // as the raw text.
            return new RawMovementLog(
                uint.Parse(splitText[0], CultureInfo.InvariantCulture),
                uint.Parse(splitText[1], CultureInfo.InvariantCulture),
                int.Parse(splitText[2], CultureInfo.InvariantCulture),
                int.Parse(splitText[3], CultureInfo.InvariantCulture),
                int.Parse(splitText[4], CultureInfo.InvariantCulture),
                ParseSensor(splitText[5]),
                ParseSensor(splitText[6]),
                ParseSensor(splitText[7]),
                MovementSources.ProtocolValueMap[splitText[8]],
                text
            );
        }
            
        // The device writes -128 for a missing sensor.
        private static Temperature? ParseSensor(string text)
        {
            var value = double.Parse(text, CultureInfo.InvariantCulture);
            // The comparison is exact on the parsed double, so "-128" and "-128.0" both give null
            // while "21.5" gives 21.5 degrees Celsius.
            return value == -128.0 ? (Temperature?)null : Temperature.FromCelsiusDegrees(value);
        }

        public MovementLog ToLog()
        {
            // A single bad line throws out of ToLog, so no partial log is returned.
            var rows = Logs.Select(Parse).ToList();
            return new MovementLog(ReferenceTime, rows);
        }
    }
}
