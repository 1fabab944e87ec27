/*
 * Code-behind that loads the embedded EULA resource into eulaBox as RTF during construction, and
 * passes the target of any clicked hyperlink to Process.Start.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using InstallerUI.Properties;

namespace InstallerUI
{
    public partial class ModifyControlView : UserControl
    {
        public ModifyControlView()
        {
            InitializeComponent();

            MemoryStream eula = new MemoryStream(Encoding.Default.GetBytes(Properties.Resources.EULA));
            // Runs after InitializeComponent, which creates eulaBox.
            eulaBox.Selection.Load(eula, System.Windows.Forms.DataFormats.Rtf);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }
    }
}
