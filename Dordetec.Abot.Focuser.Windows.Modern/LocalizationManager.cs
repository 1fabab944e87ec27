using System.Collections.Generic;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    /// <summary>
    /// The texts the views look up by key; an unknown key is returned as it is.
    /// </summary>
    public static class LocalizationManager
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            { "settings", "Settings" },
            { "monitoring", "Monitoring" },
        };

        public static string GetString(string key) => strings.TryGetValue(key, out var text) ? text : key;
    }
}
