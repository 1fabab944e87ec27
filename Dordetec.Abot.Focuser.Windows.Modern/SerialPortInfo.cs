/*
 * Lists the machine's serial ports for display. Each port combines its name from
 * SerialPort.GetPortNames, a description taken from WMI Plug and Play entity captions, and the
 * result of a test open. Results are sorted with PortNameComparer, so numeric suffixes sort by
 * number. Descriptions are matched to names case-insensitively, and a port with no matching entry
 * keeps a null description, so ToString shows only its name.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    public class SerialPortInfo
    {
        /// <summary>
        /// "USB Serial Device (COM3)" gives the description "USB Serial Device" and the port name
        /// "COM3". A caption without a trailing parenthesised part does not match.
        /// </summary>
        private static Regex wmiPortCaptionPattern = new Regex(@"^(?<description>.+) \((?<portName>.+)\)$", RegexOptions.Compiled);

        public static IOrderedEnumerable<SerialPortInfo> GetSerialPortInfos()
        {
            var portsDescriptions = GetSerialPortDescriptions();

            return SerialPort
                .GetPortNames()
                .Select(portName =>
                {
                    portsDescriptions.TryGetValue(portName, out var description);
                    // A port held by another program fails to open and is reported as
                    // inaccessible. The Select is deferred, so enumerating the result again
                    // repeats every open.
                    var isPortAccessible = IsPortAccessible(portName);
                    return new SerialPortInfo(portName, isPortAccessible, description);
                })
                .OrderBy(p => p.Name, PortNameComparer.Instance);
        }

        private static Dictionary<string, string> GetSerialPortDescriptions()
        {
            using(var searcher = new ManagementObjectSearcher(
                @"root\CIMV2",
                "SELECT * FROM Win32_PnPEntity"))
            {
                return searcher
                    .Get()
                    .Cast<ManagementBaseObject>()
                    .Select(mbo =>
                    {
                        try
                        {
                            return (string)mbo["Caption"];
                        }
                        catch
                        {
                            return null;
                        }
                    })
                    .Where(caption => caption != null)
                    .Select(caption => wmiPortCaptionPattern.Match(caption))
                    .Where(match => match.Success)
                    .GroupBy(match => match.Groups["portName"].Value, PortNameComparer.Instance)
                    .ToDictionary(
                        g => g.Key,
                        g => g.First().Groups["description"].Value,
                        PortNameComparer.Instance);
            }
        }

        public static bool IsPortAccessible(string name)
        {
            using(var sp = new System.IO.Ports.SerialPort(name))
            {
                try
                {
                    sp.Open();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public string Name { get; }

        public bool IsAccessible { get; }

        public string Description { get; }

        public SerialPortInfo(string name, bool isAccessible, string description)
        {
            this.Name = name;
            this.IsAccessible = isAccessible;
            this.Description = description;
        }

        public override string ToString()
        {
            if(this.Description == null)
            {
                return this.Name;
            }
            else
            {
                return $"{this.Name}: {this.Description}";
            }
        }
    }
}
