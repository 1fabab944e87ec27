using System.ComponentModel;
using System.Windows;

namespace InstallerUI
{
    /// <summary>
    /// The installer's shell window. Closing it from the title bar goes through the shell's
    /// CloseInstaller command (which asks first while an apply runs); only CloseUIAndExit closes it.
    /// </summary>
    public partial class InstallerMainWindow : Window
    {
        private readonly InstallerMainWindowViewModel viewModel;
        private readonly UIInteractionService interactionService;

        public InstallerMainWindow(InstallerMainWindowViewModel viewModel, UIInteractionService interactionService)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            this.interactionService = interactionService;
            this.DataContext = viewModel;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!this.interactionService.Exiting)
            {
                e.Cancel = true;
                this.viewModel.CloseInstallerCommand.Execute(null);
            }
            base.OnClosing(e);
        }
    }
}
