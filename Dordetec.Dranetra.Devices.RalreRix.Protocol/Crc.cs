using System.Collections.Generic;

namespace Dordetec.Dranetra.Devices.RalreRix.Protocol
{
    /// <summary>
    /// CRC-8/MAXIM (Dallas 1-Wire): polynomial 0x31 reflected (0x8C), initial value 0, no final
    /// xor. "$BS INFO" gives 0x0F.
    /// </summary>
    public static class Crc
    {
        public static int GetChecksum(string text) => GetChecksum(ParsingSession.Encoding.GetBytes(text));

        public static int GetChecksum(IEnumerable<byte> bytes)
        {
            var crc = 0;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8C : crc >> 1;
            }

            return crc;
        }
    }
}
