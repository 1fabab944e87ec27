using System.Windows.Controls;

namespace InstallerUI
{
    /// <summary>
    /// Interaction logic for DeinstallationControlView.xaml
    /// </summary>
    public partial class DeinstallationControlView : UserControl
    {
        public DeinstallationControlView()
        {
            InitializeComponent();
        }
    }
}
