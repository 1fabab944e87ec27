using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Windows;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using PluginContracts;
using Dordetec.Abot.Focuser.Windows.Modern.Managers;
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using Dordetec.Abot.Focuser.Windows.Modern.Windows;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    /// <summary>
    /// Picks a saved configuration or makes a new one from a plugin, hands it to the focuser view
    /// model and opens the main window. Closing it without a choice ends the app.
    /// </summary>
    public partial class StartWindow : ModernWindow
    {
        private readonly IServiceProvider provider;
        private bool chosen;

        public StartWindow(IServiceProvider provider)
        {
            this.provider = provider;
            InitializeComponent();
            DataContext = provider.GetService<StartWindowViewModel>();
        }

        /// <summary>
        /// Set from the --skipWizard option: a configuration whose setup is not finished then
        /// opens without the port-setup wizard.
        /// </summary>
        public bool SkipWizard { get; set; }

        private void OpenConfig(object sender, RoutedEventArgs e)
        {
            if (configsList.SelectedItem is Settings settings)
            {
                Start(settings);
            }
        }

        private void CreateConfig(object sender, RoutedEventArgs e)
        {
            var plugin = (PluginContracts.IComponent)((FrameworkElement)sender).DataContext;
            var name = newConfigName.Text.Trim();
            if (name.Length == 0)
            {
                ModernDialog.ShowMessage("Enter a name for the new configuration.", "New configuration", MessageBoxButton.OK);
                return;
            }

            var settings = new Settings { ConfigName = name, PluginName = plugin.Name, Port = plugin.Settings.Port };
            SettingsManager.SaveConfig(settings, false, provider.GetService<EventAggregator>());
            Start(settings);
        }

        private void Start(Settings settings)
        {
            var viewModel = provider.GetService<FocuserViewModel>();
            // With autoconnect, PerformConnect below imports the dump itself; the Settings run
            // then only picks the plugin, so it does not connect alongside it.
            var dump = settings.VariablesDump;
            if (settings.IsAutoconnecting) settings.VariablesDump = null;
            viewModel.Settings = settings;
            settings.VariablesDump = dump;

            if (settings.UISettings.ThemeSource != null)
            {
                AppearanceManager.Current.ThemeSource = settings.UISettings.ThemeSource;
            }

            if (settings.UISettings.Accent != null)
            {
                AppearanceManager.Current.AccentColor = settings.UISettings.Accent.Value;
            }

            if (!settings.SetupFinished && !SkipWizard)
            {
                var wizard = new ManualHomingWizard();
                if (wizard.ShowDialog() == true)
                {
                    SettingsManager.SaveConfig(settings, false, provider.GetService<EventAggregator>());
                }
            }

            chosen = true;
            viewModel.IsCompactView = false;
            Close();

            if (settings.IsAutoconnecting)
            {
                viewModel.PerformConnect().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Keeps the placement in the exe config's appSettings for the next start.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var bounds = RestoreBounds.IsEmpty ? new Rect(Left, Top, Width, Height) : RestoreBounds;
                Set(configuration, "IsMaximized", (WindowState == WindowState.Maximized).ToString());
                Set(configuration, "Left", bounds.Left.ToString(CultureInfo.InvariantCulture));
                Set(configuration, "Top", bounds.Top.ToString(CultureInfo.InvariantCulture));
                Set(configuration, "Width", bounds.Width.ToString(CultureInfo.InvariantCulture));
                Set(configuration, "Height", bounds.Height.ToString(CultureInfo.InvariantCulture));
                configuration.Save(ConfigurationSaveMode.Modified);
            }
            catch (ConfigurationErrorsException)
            {
                // The install folder may be read-only; the placement is then not kept.
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (!chosen)
            {
                Application.Current.Shutdown();
            }
        }

        private static void Set(Configuration configuration, string key, string value)
        {
            configuration.AppSettings.Settings.Remove(key);
            configuration.AppSettings.Settings.Add(key, value);
        }
    }
}
