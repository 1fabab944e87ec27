using System.Windows.Controls;

namespace InstallerUI
{
    /// <summary>
    /// Interaction logic for ErrorControlView.xaml
    /// </summary>
    public partial class ErrorControlView : UserControl
    {
        public ErrorControlView()
        {
            InitializeComponent();
        }
    }
}
