using System;
using System.Collections.Generic;
using Dordetec.Logging;
using Plugin.Driver.ZeroMQFocuser;
using PluginContracts;

namespace Dordetec.Abot.Focuser.Windows.Modern.Managers
{
    /// <summary>
    /// Creates the focuser plugins once and hands each a logger. The instances are reused: the
    /// view model disposes one and configures it again when the settings change.
    /// </summary>
    public class PluginManager : IDisposable
    {
        public PluginManager()
        {
            Plugins = new List<IComponent>
            {
                new BaaderSteelDriveFocuser80mm(new Logger(typeof(BaaderSteelDriveFocuser80mm).FullName)),
            };
        }

        public IEnumerable<IComponent> Plugins { get; }

        public void Dispose()
        {
            foreach (var plugin in Plugins)
            {
                plugin.Dispose();
            }
        }
    }
}
