namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    using System.Reactive.Linq;
    using System.Windows;

    using Dordetec.Abot.Focuser.Windows.Modern.Managers;

    using PluginContracts;

    using ReactiveUI;
    using System.Collections.Generic;

    /// <summary>
    /// StartWindowViewModel
    /// </summary>
    public class StartWindowViewModel : ReactiveObject
    {
        /// <summary>
        /// The plugin manager.
        /// </summary>
        private PluginManager pluginManager;

        /// <summary>
        /// The setting names.
        /// </summary>
        private IList<string> settingNames;

        /// <summary>
        /// The settings.
        /// </summary>
        private IList<Settings> settings;

        /// <summary>
        /// Gets or sets the plugin manager.
        /// </summary>
        public PluginManager PluginManager
        {
            get
            {
                return pluginManager;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref pluginManager, value);
            }
        }

        /// <summary>
        /// Gets or sets the setting names.
        /// </summary>
        public IList<string> SettingNames
        {
            get
            {
                return settingNames;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref settingNames, value);
            }
        }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        public IList<Settings> Settings
        {
            get
            {
                return settings;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref settings, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StartWindowViewModel" /> class.
        /// </summary>
        /// <param name="pluginManager">The plugin manager.</param>
        public StartWindowViewModel(PluginManager pluginManager)
        {
            this.PluginManager = pluginManager;
            // Settings is taken once at construction and not replaced by Refresh, so it holds
            // whatever SettingsManager.Configs returned at that moment.
            this.Settings = SettingsManager.Configs;
            // Called after Settings is assigned so both lists are filled when the window first
            // binds.
            this.Refresh();
        }


        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public void Refresh()
        {
            // Only the names are reloaded; a change notification is raised only when ConfigNames
            // returns a different list reference.
            this.SettingNames = SettingsManager.ConfigNames;
        }
    }
}
