/*
 * Holds the chosen plugin, where a null Plugin means none is selected.
 */
using PluginContracts;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    public class SelectedPlugin
    {
        public IComponent Plugin { get; set; }

        public bool IsSelected => Plugin != null;
    }
}
