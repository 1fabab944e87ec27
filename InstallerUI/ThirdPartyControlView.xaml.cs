using System.Windows.Controls;

namespace InstallerUI
{
    /// <summary>
    /// Interaction logic for ThirdPartyControlView.xaml
    /// </summary>
    public partial class ThirdPartyControlView : UserControl
    {
        public ThirdPartyControlView()
        {
            InitializeComponent();
        }
    }
}
