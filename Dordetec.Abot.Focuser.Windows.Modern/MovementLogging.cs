using Dranetra.Data;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    internal static class MovementLogging
    {
        private static readonly IFormatProvider culture = CultureInfo.InvariantCulture;

        /// <summary>
        /// File writes run on the task pool to keep the caller's thread free; each log is appended
        /// as one batch of lines. A batch that cannot be written (file locked, disk full) is
        /// dropped, and later logs are still appended.
        /// </summary>
        public static IDisposable SaveToFile(this IObservable<MovementLog> logs, string path)
        {
            return logs
                .ObserveOn(TaskPoolScheduler.Default)
                .Select(FormatLog)
                .Subscribe(lines =>
                {
                    try
                    {
                        File.AppendAllLines(path, lines);
                    }
                    catch (Exception)
                    {
                    }
                });
        }

        /// <summary>
        /// One CSV line per raw entry: timestamp, start, delta, direction, three temperatures,
        /// source.
        /// </summary>
        private static IEnumerable<string> FormatLog(MovementLog log)
        {
            foreach (var entry in log.RawLogs)
            {
                // Invariant culture keeps the decimal point as '.', so commas stay field
                // separators under any system locale.
                yield return string.Join(",", new[]
                {
                    log.ReferenceTime.AddMilliseconds(entry.ElapsedMilliseconds).ToString("o", culture),
                    entry.Start.ToString(culture),
                    entry.Delta.ToString(culture),
                    entry.Delta < 0 ? "IN" : "OUT",
                    FormatTemperature(entry.FirstSensor),
                    FormatTemperature(entry.SecondSensor),
                    FormatTemperature(entry.AverageSensor),
                    entry.MovementSource.ToString()
                });
            }
        }

        /// <summary>
        /// A missing sensor reading is written as "N/A"; present ones get two decimals, e.g. 21.456
        /// becomes "21.46".
        /// </summary>
        private static string FormatTemperature(Temperature? temperature) =>
            temperature?.CelsiusDegrees.ToString("F2", culture) ?? "N/A";
    }
}
