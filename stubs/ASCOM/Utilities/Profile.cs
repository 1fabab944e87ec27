// Stands in for ASCOM.Utilities.Profile of the ASCOM platform, which keeps driver registrations and
// driver settings in the Windows registry. Here they live in a plain text file,
// <ApplicationData>/ASCOM/Profile.txt (%AppData% on Windows, ~/.config under Mono), one value a line:
// device type, driver id, sub key, value name and value, separated by tabs. A registration is the
// driver's unnamed value (the registry key's default value), holding its description.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ASCOM.Utilities
{
    public class Profile : IDisposable
    {
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ASCOM", "Profile.txt");

        private static readonly object FileLock = new object();

        /// <summary>The device type the driver ids belong to; the platform starts with "Telescope".</summary>
        public string DeviceType { get; set; } = "Telescope";

        /// <summary>Ids (Key) and descriptions (Value) of the drivers registered for a device type.</summary>
        public ArrayList RegisteredDevices(string deviceType)
        {
            var devices = new ArrayList();
            foreach (string[] entry in Read().Where(e => Same(e[0], deviceType) && e[2].Length == 0 && e[3].Length == 0))
            {
                devices.Add(new KeyValuePair(entry[1], entry[4]));
            }

            return devices;
        }

        public void Register(string driverId, string descriptiveName)
        {
            Write(driverId, string.Empty, string.Empty, descriptiveName);
        }

        /// <summary>Removes the registration and every value stored for the driver.</summary>
        public void Unregister(string driverId)
        {
            lock (FileLock)
            {
                Save(Read().Where(e => !(Same(e[0], DeviceType) && Same(e[1], driverId))));
            }
        }

        public string GetValue(string driverId, string name, string subKey, string defaultValue)
        {
            string[] entry = Read().FirstOrDefault(e => Matches(e, driverId, subKey, name));
            return entry != null ? entry[4] : defaultValue;
        }

        public void WriteValue(string driverId, string name, string value)
        {
            Write(driverId, string.Empty, name, value);
        }

        public void Dispose()
        {
        }

        private void Write(string driverId, string subKey, string name, string value)
        {
            lock (FileLock)
            {
                List<string[]> entries = Read().Where(e => !Matches(e, driverId, subKey, name)).ToList();
                entries.Add(new[] { DeviceType, driverId, subKey ?? string.Empty, name, value ?? string.Empty });
                Save(entries);
            }
        }

        private bool Matches(string[] entry, string driverId, string subKey, string name)
        {
            return Same(entry[0], DeviceType) && Same(entry[1], driverId) && Same(entry[2], subKey ?? string.Empty) && Same(entry[3], name);
        }

        // Registry key and value names ignore case.
        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static List<string[]> Read()
        {
            if (!File.Exists(FilePath))
            {
                return new List<string[]>();
            }

            return File.ReadAllLines(FilePath)
                .Select(l => l.Split('\t'))
                .Where(e => e.Length == 5)
                .ToList();
        }

        private static void Save(IEnumerable<string[]> entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, entries.Select(e => string.Join("\t", e)).ToArray());
        }
    }
}
