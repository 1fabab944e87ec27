using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace InstallerUI
{
    /// <summary>
    /// Interaction logic for InstallationSuccessControlView.xaml
    /// </summary>
    public partial class InstallationSuccessControlView : UserControl
    {
        public InstallationSuccessControlView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens a manual (a local file) with the shell's handler for PDFs.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.IsFile ? e.Uri.LocalPath : e.Uri.ToString());
        }
    }
}
