using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(InstallerUI.InstallerBootstrapperApplication))]

namespace InstallerUI
{
    /// <summary>
    /// The class Burn's managed host loads (named by BootstrapperCore.config and the assembly
    /// attribute above). Run builds the shell view model with MEF, shows the main window for a
    /// full display, starts detection and runs the UI thread until the installer closes.
    /// </summary>
    public class InstallerBootstrapperApplication : BootstrapperApplication
    {
        private int exitCode;

        protected override void Run()
        {
            this.Engine.Log(LogLevel.Verbose, "InstallerEVENT: Run");
            var dispatcher = Dispatcher.CurrentDispatcher;
            // Commands and bindings made before Dispatcher.Run already see the UI thread's
            // context, so CanExecuteChanged raised on the engine's thread is posted back here.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(dispatcher));
            var interactionService = new UIInteractionService(dispatcher);

            // The engine's exit code is the status of the last apply; 0 when nothing was applied.
            this.ApplyComplete += (_, ea) => this.exitCode = ea.Status;

            var viewModel = ComposeShell(this, interactionService);

            if (this.Command.Display == Display.Full)
            {
                var window = new InstallerMainWindow(viewModel, interactionService);
                window.Title = this.Engine.StringVariables["BundleName"];
                interactionService.MainWindow = window;
                window.Show();
            }

            this.Engine.Detect();
            Dispatcher.Run();

            this.Engine.Quit(this.exitCode);
        }

        /// <summary>
        /// MEF builds the shell view model: its importing constructor takes the bootstrapper and
        /// the engine, and its [Import] takes the UI service.
        /// </summary>
        internal static InstallerMainWindowViewModel ComposeShell(BootstrapperApplication bootstrapper, IUIInteractionService interactionService)
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(InstallerMainWindowViewModel)));
            container.ComposeExportedValue<BootstrapperApplication>(bootstrapper);
            container.ComposeExportedValue<Engine>(bootstrapper.Engine);
            container.ComposeExportedValue<IUIInteractionService>(interactionService);
            return container.GetExportedValue<InstallerMainWindowViewModel>();
        }
    }
}
