/*
 * Probes a serial port and returns the name the device reports, or null on any error or timeout.
 * At 19200 baud it sends a CRC-enable command and waits for a reply containing "OK". It then sends
 * an INFO query and waits for a "STATUS NAME:<name>;" field. One 500 ms token bounds both
 * exchanges together.
 */
using System;
using System.Collections.Immutable;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    public static class SteelGoIdentifier
    {
        private static readonly Regex namePattern = new Regex(@"STATUS NAME:(?<name>[^;]+);", RegexOptions.Compiled);

        public static async Task<string> TryIdentifyAsync(string portName)
        {
            try
            {
                using(var port = new SerialPort(portName))
                using(var cts = new CancellationTokenSource(millisecondsDelay: 500))
                {
                    port.BaudRate = 19200;
                    port.Encoding = Encoding.ASCII;

                    port.Open();

                    // ToTask subscribes before the command is written, and GetIncomingUpdates
                    // clears the input buffer first, so bytes left from earlier traffic cannot
                    // satisfy the wait.
                    var crcCommand = GetIncomingUpdates(port)
                        .FirstAsync(buffer => buffer.Contains("OK"))
                        .ObserveOn(TaskPoolScheduler.Default)
                        .ToTask(cts.Token);

                    port.Write("$BS CRC_ENABLE\r\n");

                    await crcCommand.ConfigureAwait(false);

                    var infoCommand = GetIncomingUpdates(port)
                        .Select(buffer => namePattern.Match(buffer))
                        .FirstAsync(match => match.Success)
                        .Select(match => match.Groups["name"].Value)
                        .ObserveOn(TaskPoolScheduler.Default)
                        .ToTask(cts.Token);

                    port.Write("$BS INFO*0F\r\n");

                    return await infoCommand.ConfigureAwait(false);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads up to 100 bytes at a time and repeats without end. Every byte received is added to
        /// one growing string, which is emitted after each read, so a reply split across reads
        /// matches once it is complete.
        /// </summary>
        private static IObservable<string> GetIncomingUpdates(SerialPort port)
        {
            port.DiscardInBuffer();
            return Observable
                .FromAsync(async token =>
                {
                    var buffer = new byte[100];
                    var read = await port.BaseStream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false);
                    return buffer.Take(read);
                }, TaskPoolScheduler.Default)
                .Repeat()
                .Scan(ImmutableList<byte>.Empty, (acc, bytes) => acc.AddRange(bytes))
                .Select(bytes => Encoding.ASCII.GetString(bytes.ToArray()));
        }
    }
}
