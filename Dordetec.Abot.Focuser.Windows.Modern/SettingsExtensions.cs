using System.Globalization;
using System.Linq;
using PluginContracts;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    /// <summary>
    /// Settings kept in Settings.AdditionalSettings under their method names; a missing or
    /// unreadable entry gives the default.
    /// </summary>
    public static class SettingsExtensions
    {
        public static bool IsUpDownKeysFlipped(this Settings settings) =>
            bool.TryParse(Get(settings, nameof(IsUpDownKeysFlipped)), out var value) && value;

        public static int DelayBeforeHoopStepsInMillis(this Settings settings) =>
            int.TryParse(Get(settings, nameof(DelayBeforeHoopStepsInMillis)), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 100;

        private static string Get(Settings settings, string key) =>
            settings.AdditionalSettings.LastOrDefault(x => x.Key == key)?.Value;
    }
}
