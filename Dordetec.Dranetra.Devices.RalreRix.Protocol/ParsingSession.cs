/*
 * Extracts framed replies from a byte buffer and turns them into IReply results. ProcessNewData
 * repeatedly cuts the next frame from the buffer, verifies an optional hexadecimal checksum after
 * the last '*', and for a "$BS " line tries the error pattern first and then the injected status
 * parser. Frames that are malformed, fail the checksum or match neither parser are dropped, and
 * the loop moves on to the next one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;

namespace Dordetec.Dranetra.Devices.RalreRix.Protocol
{
    public class ParsingSession : IBufferParsingSession<IReply>
    {
        public static readonly Encoding Encoding = Encoding.UTF8;

        /// <summary>
        /// contentPattern requires the "$BS " prefix and captures the rest. errorPattern then
        /// recognises content that starts with "ERROR: ", whose message may be empty.
        /// </summary>
        private static readonly Regex contentPattern =
            new Regex("^\\$BS (?<content>.+)$", RegexOptions.Compiled),
            errorPattern = new Regex("^ERROR: (?<message>.*)$", RegexOptions.Compiled);

        private readonly IParsingBuffer<byte> buffer;
        private readonly Func<string, IReply> statusParser;

        public IReply Result { get; private set; }

        object IBufferParsingSession.Result => Result;

        public bool HasResult => Result != null;

        public bool LogOutcoming => true;

        public bool LogIncoming => true;

        /// <summary>
        /// Lookup table indexed by byte value. Printable ASCII from 0x21 to 0x7E stays as is, while
        /// space, backslash and every other byte become a backslash and two hex digits, e.g. 0x20
        /// becomes "\20" and '\' becomes "\5C".
        /// </summary>
        private static readonly string[] asciiRepresentations =
            Enumerable.Range(0, 256)
                .Select(b => b >= 0x21 && b <= 0x7E && b != '\\' ? ((char)b).ToString() : $"\\{b:X2}")
                .ToArray();

        public ParsingSession(IParsingBuffer<byte> buffer, Func<string, IReply> statusParser)
        {
            this.buffer = buffer;
            this.statusParser = statusParser;
        }

        public void ProcessNewData()
        {
            while (true)
            {
                // The whole buffer is copied on each pass. A null message means no complete frame
                // is present yet, so the method returns and waits for more data.
                var message = TryGetMessage(buffer.ToArray());

                if (message == null)
                    return;

                // Removes the frame plus two more bytes from the front, e.g. a 10-byte frame
                // discards 12 bytes. This happens before any check, so a rejected frame is not
                // read again.
                buffer.DiscardFront(message.Length + 2);

                switch (CheckChecksum(message, out var controlledFragment))
                {
                    case ChecksumCheckResult.Malformed _:
                        break;

                    case ChecksumCheckResult.Fail _:
                        break;

                    default:
                        var contentMatch = contentPattern.Match(controlledFragment);

                        if (!contentMatch.Success)
                            break;

                        var content =  contentMatch.Groups["content"].Value;
                        // The first non-null result ends processing. If both parsers give null,
                        // Result stays null and the loop continues.
                        Result = TryParseError(content);
                        if (Result != null)
                            return;

                        Result = statusParser(content);
                        if (Result != null)
                            return;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the bytes from the first '$' up to, but not including, the first CR or LF after
        /// it. Returns null when there is no '$' or no terminator yet.
        /// </summary>
        private static byte[] TryGetMessage(byte[] data)
        {
            const int messageCommandCharacterCode = '$';

            var start = Array.IndexOf(data, (byte) messageCommandCharacterCode);

            if (start < 0)
                return null;

            var end = 0;
            var success = false;

            for (var i = start + 1; i < data.Length; i++)
            {
                var b = data[i];

                if (b == 13 || b == 10)
                {
                    end = i;
                    success = true;
                    break;
                }
            }

            if (!success)
                return null;

            var chunk = new byte[end - start];
            Array.Copy(data, start, chunk, 0, chunk.Length);

            return chunk;
        }

        private static ChecksumCheckResult CheckChecksum(byte[] chunk, out string controlledFragment)
        {
            const int checksumSplitter = '*';

            // The last '*' is used, so a '*' inside the content does not split it. Without any
            // '*', the whole frame passes unchecked.
            var checksumStart = Array.LastIndexOf(chunk, (byte)checksumSplitter);

            if (checksumStart < 0)
            {
                controlledFragment = Encoding.GetString(chunk);
                return ChecksumCheckResult.Pass.Instance;
            }

            var checksumContentLength = chunk.Length - checksumStart - 1;
            if (checksumContentLength <= 0)
            {
                controlledFragment = null;
                return ChecksumCheckResult.Malformed.Instance;
            }

            controlledFragment = Encoding.GetString(chunk, 0, checksumStart);
            var checksumText = Encoding.GetString(chunk, checksumStart + 1, checksumContentLength);

            // A checksum made only of 'X' characters, e.g. "XX", is accepted without computing
            // anything.
            if (checksumText.All(ch => ch == 'X'))
                return ChecksumCheckResult.Pass.Instance;

            if (!int.TryParse(
                checksumText,
                NumberStyles.HexNumber,
                CultureInfo.InvariantCulture,
                out var actualChecksum))
            {
                return ChecksumCheckResult.Malformed.Instance;
            }

            // The CRC covers every byte before the '*', including the leading '$'.
            var expectedChecksum = Crc.GetChecksum(chunk.Take(checksumStart));
            if (expectedChecksum != actualChecksum)
                return new ChecksumCheckResult.Fail(expectedChecksum, actualChecksum);

            return ChecksumCheckResult.Pass.Instance;
        }

        public void ProcessEndOfData()
        {
        }

        private static DeviceErrorReply TryParseError(string content)
        {
            var match = errorPattern.Match(content);
            if (!match.Success)
                return null;

            return new DeviceErrorReply(match.Groups["message"].Value);
        }

        public void Dispose()
        {
        }

        public static string GetFriendlyAscii(IEnumerable<byte> bytes) =>
            string.Join(string.Empty, bytes.Select(b => asciiRepresentations[b]));
    }
}
