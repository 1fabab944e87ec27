/*
 * Same loading as the license view: on construction it fills the repair screen's rich text box
 * with the embedded EULA RTF resource, and its hyperlinks open through the shell.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace InstallerUI
{
    /// <summary>
    /// Interaction logic for RepairControlView.xaml
    /// </summary>
    public partial class RepairControlView : System.Windows.Controls.UserControl
    {
        public RepairControlView()
        {
            InitializeComponent();
            var stream = new MemoryStream(Encoding.Default.GetBytes(Properties.Resources.EULA));
            // This loads the EULA resource, not a separate repair text, decoded with the system
            // ANSI code page.
            eulaBox.Selection.Load(stream, DataFormats.Rtf); 
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }
    }
}
