using System.Windows.Controls;

namespace InstallerUI
{
    /// <summary>
    /// Interaction logic for ProgressControlView.xaml
    /// </summary>
    public partial class ProgressControlView : UserControl
    {
        public ProgressControlView()
        {
            InitializeComponent();
        }
    }
}
