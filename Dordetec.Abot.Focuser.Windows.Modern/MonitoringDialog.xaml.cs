using System.Windows.Controls;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    /// <summary>
    /// Overlay panel; it binds to the FocuserViewModel of the window it is laid over.
    /// </summary>
    public partial class MonitoringDialog : UserControl
    {
        public MonitoringDialog()
        {
            InitializeComponent();
        }
    }
}
