/*
 * String conventions linking ports, host ids and sample topics: a host id is HostPrefix followed
 * by the port, and a sample topic is a port and a property name joined by a slash.
 */
using System;
using System.Text.RegularExpressions;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    public static class IdConventions
    {
        /// <summary>
        /// The greedy port group takes everything before the last slash and the property group
        /// takes what follows, so "a/b/Temp" gives port "a/b"; a topic with no slash or ending in a
        /// slash does not match.
        /// </summary>
        public static readonly Regex HostSampleTopicPattern
            = new Regex(@"^(?<port>.+)\/(?<property>[^\/]+)$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public const string HostPrefix = "HOST_";

        public static string GetHostIdFromPort(this string port)
        {
            return HostPrefix + port;
        }

        public static string GetPortFromHostId(this string hostId)
        {
            // For example "HOST_X1" gives "X1"; any id lacking the prefix throws
            // ArgumentException.
            if (!hostId.StartsWith(HostPrefix))
                throw new ArgumentException($"{nameof(hostId)}={hostId} does not match the pattern");
            return hostId.Substring(HostPrefix.Length);
        }

        public static string ParseHostIdFromSampleTopic(this string topic)
        {
            var match = HostSampleTopicPattern.Match(topic);
            if (!match.Success)
                throw new Exception("Matching failed. Input: " + topic);

            // Returns the port part alone, without HostPrefix.
            return match.Groups["port"].Value;
        }
    }
}
