/*
 * Starts the WPF focuser application. The constructor builds the dependency-injection container,
 * publishes it through the static Locator, forces invariant culture and installs a global error
 * dialog. OnStartup then creates the main, start and compact windows, applies the default theme
 * and branches on the command-line arguments. The first branch is a headless config-to-device or
 * device-to-config transfer that exits the process. The second opens one settings file in the full
 * view. With no free arguments, the start window is shown at its saved bounds, and any other
 * argument mix prints the options and exits with code 1.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using FirstFloor.ModernUI.Presentation;
using Microsoft.Extensions.DependencyInjection;
using PluginContracts;
using Dordetec.Abot.Focuser.Windows.Modern.Managers;
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using Settings = PluginContracts.Settings;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    public partial class App : Application
    {
        /// <summary>
        /// Both are created in OnStartup. StartWindow is shown only in the branch with no free
        /// arguments, while CompactWindow shows or hides itself from the view model.
        /// </summary>
        private StartWindow StartWindow;
        private CompactWindow CompactWindow;
        /// <summary>
        /// Built once in the constructor and also published as Locator.Provider, so instance and
        /// static lookups share the same registrations.
        /// </summary>
        private IServiceProvider provider;

        public App()
        {
            var services = new ServiceCollection();

            services.ConfigureServices();
            services.ConfigureViewModels();

            provider = services.BuildServiceProvider();

            // This must be set before any window is constructed, because CompactWindow and the
            // error handler resolve services through Locator.
            Locator.Provider = provider;

            // Invariant culture for WPF and for this thread makes number parsing
            // locale-independent; the window bounds read in OnStartup rely on it, e.g. "1280.5"
            // parses as 1280.5 even where the system uses a decimal comma.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.InvariantCulture.IetfLanguageTag)));
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        /// <summary>
        /// Any exception reaching the dispatcher is shown in a modal report window; setting Handled
        /// keeps the application running instead of terminating.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Locator.Provider.GetService<Dordetec.Abot.Focuser.Windows.Modern.ViewModels.ErrorReportViewModel>().FillWithException(e.Exception);
            var error = new Windows.ErrorReportWindow();

            error.ShowDialog();

            e.Handled = true;
        }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            MainWindow = new MainWindow(provider);
            StartWindow = new StartWindow(provider);
            CompactWindow = new CompactWindow(provider);

            AppearanceManager.Current.ThemeSource = AppearanceManager.LightThemeSource;
            AppearanceManager.Current.AccentColor = Color.FromRgb(0xF0, 0xA3, 0x0A);

            // Free arguments are everything that is not a known option, matched exactly; Except
            // also drops duplicates. A config path or port value lands here, so arguments made
            // only of known flags lead to the start-window branch.
            var args = e.Args.Except(CliOptions.AllOptions, StringComparer.InvariantCulture).ToList();


            if (args.Any())
            {
                // Headless transfer mode needs --config and --port each followed by a value. It
                // exits with 0 after the transfer or with 1 on missing or bad input.
                if (e.Args.Contains("--config2device") || e.Args.Contains("--device2config"))
                {
                    var configIndex = Array.IndexOf(e.Args, "--config");
                    var portIndex = Array.IndexOf(e.Args, "--port");

                    if (configIndex == -1 || portIndex == -1)
                    {
                        Console.WriteLine("Missing {0} or {1} flag", "--port", "--config");
                        Environment.Exit(1);
                    }

                    // The length check keeps e.Args[configIndex + 1] in range when --config is the
                    // last argument.
                    if (configIndex + 1 >= e.Args.Length || !File.Exists(e.Args[configIndex + 1]))
                    {
                        Console.WriteLine("Config file does not exist or is not specified", "--port", "--config");
                        Environment.Exit(1);
                    }

                    // A port name starting with VIRTUAL skips the accessibility probe, so "--port
                    // VIRTUAL1" passes without hardware; any other name must be openable.
                    if (portIndex + 1 >= e.Args.Length || !e.Args[portIndex + 1].StartsWith("VIRTUAL") && !SerialPortInfo.IsPortAccessible(e.Args[portIndex + 1]))
                    {
                        Console.WriteLine("Port does not exist or is not specified", "--port", "--config");
                        Environment.Exit(1);
                    }

                    var configParam = e.Args[configIndex + 1];
                    var portParam = e.Args[portIndex + 1];

                    var settings = SettingsManager.GetConfig(configParam);
                    settings.Port = portParam;
                    // Setting the view model's Settings below runs ConfigToDevice, which would
                    // push a stored dump; the dump is held back so that run only picks the plugin.
                    var dump = settings.VariablesDump;
                    settings.VariablesDump = null;



                    // Exactly one direction flag must be present; both together fall to the error
                    // branch.
                    if (e.Args.Contains("--config2device") && !e.Args.Contains("--device2config"))
                    {
                        var viewModel = provider.GetService<FocuserViewModel>();
                        viewModel.Settings = settings;
                        // The dump is restored after the Settings assignment so the ConfigToDevice
                        // call below writes it; Wait blocks startup until the transfer finishes.
                        settings.VariablesDump = dump;
                        viewModel.ConfigToDevice().Wait();

                        Environment.Exit(0);
                    }
                    else if (!e.Args.Contains("--config2device") && e.Args.Contains("--device2config"))
                    {
                        var viewModel = provider.GetService<FocuserViewModel>();
                        viewModel.Settings = settings;
                        viewModel.DeviceToConfig().Wait();

                        Environment.Exit(0);
                    }
                    else
                    {
                        Console.WriteLine("Cannot specify both {0} and {1}", "--config2device", "--device2config");
                        Environment.Exit(1);
                    }
                }
                else if (args.Count == 1 && File.Exists(args.First()))
                {
                    Settings settings = SettingsManager.GetConfig(args.First());
                    var viewModel = provider.GetService<FocuserViewModel>();
                    // With autoconnect, the connect below imports the dump itself; the Settings
                    // run then only picks the plugin, so it does not connect alongside it.
                    var dump = settings.VariablesDump;
                    if (settings.IsAutoconnecting) settings.VariablesDump = null;
                    viewModel.Settings = settings;
                    settings.VariablesDump = dump;
                    viewModel.IsCompactView = false;

                    // A theme or accent saved in the file overrides the defaults set above; a null
                    // value keeps the default.
                    if (settings.UISettings.ThemeSource != null)
                    {
                        AppearanceManager.Current.ThemeSource = settings.UISettings.ThemeSource;
                    }

                    if (settings.UISettings.Accent != null)
                    {
                        AppearanceManager.Current.AccentColor = settings.UISettings.Accent.Value;
                    }

                    if (settings.IsAutoconnecting)
                    {
                        // The connect is started on the dispatcher and not awaited, so startup
                        // continues while it runs.
                        Dispatcher.Invoke(() =>
                        {
                            provider.GetService<FocuserViewModel>().PerformConnect().ConfigureAwait(false);
                        });
                    }
                }
                else
                {
                    // Any other free-argument combination is rejected, such as two paths or a path
                    // to a missing file.
                    Console.WriteLine("Supported options: " + string.Join("\n", CliOptions.AllOptions));
                    Environment.Exit(1);
                }
            }
            else
            {
                // This branch is reached when all arguments are known options, so e.Args rather
                // than args is checked for the skip-wizard flag. Bounds come from the executable's
                // appSettings; IsMaximized is lowercased first, so "True" counts.
                var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var maximized = configuration.AppSettings.Settings["IsMaximized"].Value.ToLower() == "true";

                StartWindow.WindowState = maximized ? WindowState.Maximized : WindowState.Normal;
                StartWindow.Left = double.Parse(configuration.AppSettings.Settings["Left"].Value);
                StartWindow.Top = double.Parse(configuration.AppSettings.Settings["Top"].Value);
                StartWindow.Width = double.Parse(configuration.AppSettings.Settings["Width"].Value);
                StartWindow.Height = double.Parse(configuration.AppSettings.Settings["Height"].Value);
                StartWindow.SkipWizard = e.Args.Contains(CliOptions.SkipWizard);

                StartWindow.Show();
            }
        }
    }
}
