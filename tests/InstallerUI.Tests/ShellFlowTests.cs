/*
 * Drives the installer's main view model through a full Burn session without a real engine or
 * window. Start builds a bootstrapper whose Engine and Command are set by reflection. It then
 * composes the shell around it with a UI service that runs work inline, and replays detection.
 * Each test then feeds more engine callbacks or runs shell commands. It checks the current page,
 * the plans FakeEngine recorded and whether the UI closed. xUnit creates a new instance per test,
 * so the engine, UI and shell are never shared. Dispose removes the log file the shell points to.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using Xunit;

namespace InstallerUI.Tests
{
    /// <summary>
    /// Drives the shell the way Burn does, through the bootstrapper's IBootstrapperApplication
    /// callbacks, and checks the page the user ends up on.
    /// </summary>
    public class ShellFlowTests : IDisposable
    {
        private const int UserExit = unchecked((int)0x80070642);
        private const int InstallFailure = unchecked((int)0x80070643);

        private class TestBootstrapper : BootstrapperApplication
        {
            /// <summary>
            /// Run does nothing; each test calls the bootstrapper callbacks directly instead.
            /// </summary>
            protected override void Run() { }
        }

        /// <summary>Runs UI work inline, as if every callback came on the UI thread.</summary>
        private class InlineUI : IUIInteractionService
        {
            public bool Closed;
            public void ShowMessageBox(string message) { }
            public void CloseUIAndExit() { Closed = true; }
            /// <summary>
            /// Runs the body at once on the calling thread, so each callback's effect on the view
            /// model is visible as soon as it returns.
            /// </summary>
            public void RunOnUIThread(Action body) { body(); }
            public IntPtr GetMainWindowHandle() { return IntPtr.Zero; }
        }

        static ShellFlowTests()
        {
            // Mono keeps the registry in files: these tests get a folder of their own, set before
            // the first registry read.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "installer-tests-registry"));
        }

        private readonly FakeEngine engine = new FakeEngine();
        private readonly InlineUI ui = new InlineUI();
        private InstallerMainWindowViewModel shell;
        private IBootstrapperApplication burn;

        private void Start(LaunchAction action, Display display, bool installed)
        {
            var bootstrapper = new TestBootstrapper();
            var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            // Engine and Command are set through reflection, with both public and non-public
            // flags, before ComposeShell receives the bootstrapper.
            typeof(BootstrapperApplication).GetProperty("Engine", flags).SetValue(bootstrapper, engine.ToEngine());
            // Held as object so that the two reflected field writes land on the same instance that
            // is then handed to the Command property.
            object command = new Command();
            typeof(Command).GetField("action", flags).SetValue(command, action);
            typeof(Command).GetField("display", flags).SetValue(command, display);
            typeof(BootstrapperApplication).GetProperty("Command", flags).SetValue(bootstrapper, command);

            shell = InstallerBootstrapperApplication.ComposeShell(bootstrapper, ui);
            burn = bootstrapper;
            // ApplyComplete merges the logs under LocalApplicationData\Temp, which Windows always has.
            Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
            // Replays detection with a package count of 1. The installed flag and the command's
            // action together decide the first page checked by the tests.
            burn.OnDetectBegin(installed, 1);
            burn.OnDetectComplete(0);
        }

        private string LogPath
        {
            // Reads the shell's private logPath field, so renaming that field breaks these tests.
            get { return (string)typeof(InstallerMainWindowViewModel).GetField("logPath", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(shell); }
        }

        public void Dispose()
        {
            // shell stays null when Start never ran, and LogPath would then read the field from
            // null.
            if (shell != null && File.Exists(LogPath))
            {
                File.Delete(LogPath);
            }
        }

        [Fact]
        public void Engine_error_is_shown_on_the_error_page()
        {
            Start(LaunchAction.Uninstall, Display.Full, installed: true);
            Assert.IsType<DeinstallationControlViewModel>(shell.CurrentViewModel);
            burn.OnApplyBegin();
            // The error arrives during apply. The page must show its message once apply completes
            // with a failure code.
            burn.OnError(ErrorType.WindowsInstaller, "ProductPackage", 1603, "Disk full", 0, 0, new string[0], 0);
            burn.OnApplyComplete(InstallFailure, ApplyRestart.None);

            var page = Assert.IsType<ErrorControlViewModel>(shell.CurrentViewModel);
            Assert.Equal("Disk full", page.ErrorMessage);
            Assert.True(shell.SendLogCommand.CanExecute(null));
        }

        [Fact]
        public void Confirmed_cancel_rolls_back_and_shows_the_cancellation_page()
        {
            Start(LaunchAction.Uninstall, Display.Full, installed: true);
            burn.OnApplyBegin();
            Assert.IsType<ProgressControlViewModel>(shell.CurrentViewModel);

            // Publishing Cancelling and then Cancelled on the shell's own aggregator must make the
            // next progress callback answer Cancel.
            shell.eventAggregator.Publish(new InstallerEvent(InstallerEventType.Cancelling, true));
            shell.eventAggregator.Publish(new InstallerEvent(InstallerEventType.Cancelled, true));
            Assert.Equal(Result.Cancel, burn.OnExecuteProgress("ProductPackage", 10, 10));
            burn.OnApplyComplete(UserExit, ApplyRestart.None);

            var page = Assert.IsType<CancellationControlViewModel>(shell.CurrentViewModel);
            Assert.StartsWith("The uninstallation has been cancelled.", page.CancellationMessage);
        }

        [Theory]
        [InlineData(LaunchAction.Modify)]
        [InlineData(LaunchAction.Repair)]
        public void Modify_and_repair_run_as_an_installation(LaunchAction action)
        {
            Start(action, Display.Full, installed: true);
            Assert.IsType(action == LaunchAction.Modify ? typeof(ModifyControlViewModel) : typeof(RepairControlViewModel), shell.CurrentViewModel);

            (action == LaunchAction.Modify ? shell.ModifyCommand : shell.RepairCommand).Execute(null);
            Assert.Equal(new[] { action }, engine.Planned.ToArray());
            burn.OnPlanComplete(0);
            Assert.Equal(1, engine.Applied);
            burn.OnApplyBegin();
            // Modify and repair both show the installation progress text.
            Assert.Equal("Installing product", Assert.IsType<ProgressControlViewModel>(shell.CurrentViewModel).GlobalProgressMessage);
            burn.OnApplyComplete(0, ApplyRestart.None);

            Assert.IsType<InstallationSuccessControlViewModel>(shell.CurrentViewModel);
        }

        [Fact]
        public void Setup_page_keeps_the_default_folder_when_the_installed_product_names_none()
        {
            // Writes under the 64-bit LocalMachine view in the registry folder set by the static
            // constructor. It creates an Uninstall key with no entries and a product key that
            // holds a version but no folder.
            var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using (machine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"))
            using (var product = machine.CreateSubKey(@"SOFTWARE\ExampleVendor\SteelGo II"))
            {
                product.SetValue("Version", "0.9");
            }

            try
            {
                Start(LaunchAction.Install, Display.Full, installed: false);

                var page = Assert.IsType<SetupControlViewModel>(shell.CurrentViewModel);
                Assert.True(page.SteelGoInstalled);
                // With no folder recorded for the product, the path falls back to InstallFolder
                // joined with the manufacturer and bundle name.
                Assert.Equal(Path.Combine("/opt/installer-test", @"ExampleVendor\SteelGo II"), page.InstallPath);
            }
            finally
            {
                // Removes the product's tree so later runs start without it. The Uninstall key is
                // left in place, with no entries.
                machine.DeleteSubKeyTree(@"SOFTWARE\ExampleVendor");
            }
        }

        [Fact]
        public void Uninstall_page_opens_no_folder_that_was_never_created()
        {
            Start(LaunchAction.Uninstall, Display.Full, installed: true);
            var page = Assert.IsType<DeinstallationControlViewModel>(shell.CurrentViewModel);
            // The logs folder does not exist here, and the test passes only if the navigate
            // command then throws nothing.
            Assert.False(Directory.Exists(page.LogsPath));

            page.NavigateToLogsCommand.Execute(null);
        }

        [Fact]
        public void Silent_run_exits_when_planning_fails()
        {
            Start(LaunchAction.Uninstall, Display.None, installed: true);
            // With Display.None, detection has already planned the command-line action. A failed
            // plan must close the UI without calling Apply.
            burn.OnPlanComplete(InstallFailure);

            Assert.Equal(0, engine.Applied);
            Assert.True(ui.Closed);
        }

        [Fact]
        public void Silent_run_plans_the_command_line_action_and_exits_after_apply()
        {
            Start(LaunchAction.Uninstall, Display.None, installed: true);
            // Planned right after Start, with no page command executed.
            Assert.Equal(new[] { LaunchAction.Uninstall }, engine.Planned.ToArray());
            burn.OnPlanComplete(0);
            burn.OnApplyBegin();
            burn.OnApplyComplete(0, ApplyRestart.None);

            Assert.Equal(1, engine.Applied);
            Assert.True(ui.Closed);
        }
    }
}
