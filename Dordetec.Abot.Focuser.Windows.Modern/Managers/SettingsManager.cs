using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Dordetec.Abot.Focuser.Windows.Modern.Infrastructure.Notifications;
using Newtonsoft.Json;
using PluginContracts;

namespace Dordetec.Abot.Focuser.Windows.Modern.Managers
{
    /// <summary>
    /// Reads and writes settings files as JSON. Settings made in the app live as
    /// &lt;ConfigName&gt;.json in a folder under %AppData%; settings read from a file are saved
    /// back to that file.
    /// </summary>
    public static class SettingsManager
    {
        private static readonly string ConfigFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SteelGo II", "configs");

        private static readonly ConditionalWeakTable<Settings, string> paths = new ConditionalWeakTable<Settings, string>();

        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            ObjectCreationHandling = ObjectCreationHandling.Auto,
        };

        /// <summary>
        /// Every readable settings file of the folder, ordered by file name.
        /// </summary>
        public static IList<Settings> Configs =>
            (Directory.Exists(ConfigFolder) ? Directory.GetFiles(ConfigFolder, "*.json") : new string[0])
                .OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
                .Select(TryGetConfig)
                .Where(s => s != null)
                .ToList();

        public static IList<string> ConfigNames => Configs.Select(s => s.ConfigName).ToList();

        public static Settings GetConfig(string path)
        {
            var settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(path), jsonSettings);
            if (settings == null)
            {
                throw new InvalidDataException($"{path} holds no settings.");
            }

            paths.Add(settings, Path.GetFullPath(path));
            return settings;
        }

        /// <summary>
        /// Writes the settings to the file they were read from, or else to the folder under
        /// their ConfigName. Unless silent, the save is reported on the console.
        /// </summary>
        public static void SaveConfig(Settings settings, bool silent, EventAggregator eventAggregator)
        {
            var path = paths.GetValue(settings, s =>
                Path.Combine(ConfigFolder, string.Join("_", (s.ConfigName ?? "config").Split(Path.GetInvalidFileNameChars())) + ".json"));

            // Saves come from the dispatcher and from the command thread; one at a time.
            lock (paths)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var temporary = path + ".tmp";
                File.WriteAllText(temporary, JsonConvert.SerializeObject(settings, jsonSettings));
                if (File.Exists(path))
                {
                    File.Replace(temporary, path, null);
                }
                else
                {
                    File.Move(temporary, path);
                }
            }

            if (!silent)
            {
                eventAggregator?.Publish(new Message($"Settings saved to {path}", MessageLevels.Info));
            }
        }

        private static Settings TryGetConfig(string path)
        {
            try
            {
                return GetConfig(path);
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
