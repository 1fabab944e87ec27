using System.Windows.Controls;

namespace InstallerUI
{
    /// <summary>
    /// Interaction logic for CancellationControlView.xaml
    /// </summary>
    public partial class CancellationControlView : UserControl
    {
        public CancellationControlView()
        {
            InitializeComponent();
        }
    }
}
