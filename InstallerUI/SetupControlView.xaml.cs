/*
 * Code-behind of the setup page. It loads the XAML and passes any hyperlink's target to the shell
 * to open.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace InstallerUI
{
    /// <summary>
    /// Interaction logic for SetupControlView.xaml
    /// </summary>
    public partial class SetupControlView : UserControl
    {
        public SetupControlView()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // File links are passed here as their full URI string, not as a local path.
            Process.Start(e.Uri.ToString());
        }
    }
}
