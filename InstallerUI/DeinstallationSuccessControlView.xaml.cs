/*
 * Code-behind of the deinstallation success page; its constructor only loads the page's XAML
 * layout.
 */
using System.Windows.Controls;

namespace InstallerUI
{
    /// <summary>
    /// Interaction logic for DeinstallationSuccessControlView.xaml
    /// </summary>
    public partial class DeinstallationSuccessControlView : UserControl
    {
        public DeinstallationSuccessControlView()
        {
            InitializeComponent();
        }
    }
}
