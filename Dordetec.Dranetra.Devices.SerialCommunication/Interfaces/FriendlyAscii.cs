using System.Collections.Generic;
using System.Linq;

namespace Dordetec.Dranetra.Devices.SerialCommunication.Interfaces
{
    /// <summary>
    /// Shows bytes for logs: printable ASCII as is, the rest and '\' as "\XX" hex.
    /// Declared in the namespace every caller already imports.
    /// </summary>
    public static class FriendlyAsciiExtensions
    {
        private static readonly string[] asciiRepresentations =
            Enumerable.Range(0, 256)
                .Select(b => b >= 0x21 && b <= 0x7E && b != '\\' ? ((char)b).ToString() : $"\\{b:X2}")
                .ToArray();

        public static string GetFriendlyAscii(this IEnumerable<byte> bytes) =>
            string.Join(string.Empty, bytes.Select(b => asciiRepresentations[b]));
    }
}
