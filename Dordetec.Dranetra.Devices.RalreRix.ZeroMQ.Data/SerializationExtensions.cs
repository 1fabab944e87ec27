/*
 * UTF-8 conversions between strings and bytes, used by JsonSerializer, and Sanitize helpers that
 * render a NetMQ message or frame as text.
 */
using System.Text;
using NetMQ;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    public static class SerializationExtensions
    {
        public static byte[] GetBytes(this string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        public static string GetString(this byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        public static string Sanitize(this NetMQMessage message) => Sanitize(message.ToString());
        public static string Sanitize(this NetMQFrame frame) => Sanitize(frame.ToString());

        /// <summary>
        /// Doubling braces lets the text serve as a format string, as in string.Format, without
        /// braces being read as placeholders: {a} becomes {{a}}.
        /// </summary>
        private static string Sanitize(string text) =>
            new StringBuilder(text).Replace("{", "{{").Replace("}", "}}").ToString();
    }
}
