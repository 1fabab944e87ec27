/*
 * Backs an about page whose bindings read a logo image and a version string from the page itself.
 * On construction it loads an embedded RTF licence text into a rich text box, and clicked
 * hyperlinks are opened outside the app.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace Dordetec.Abot.Focuser.Windows.Modern.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView
    {
        public ImageSource DaldeliaLogo
        {
            get
            {
                // A new BitmapImage is built from the embedded resource on every read of this
                // property.
                var assembly = Assembly.GetExecutingAssembly();
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = assembly.GetManifestResourceStream("Dordetec.Abot.Focuser.Windows.Modern.Assets.baaderlogo.gif");
                image.EndInit();
                return image;
            }
        }

        /// <summary>
        /// If the assembly has no version, the null-conditional yields null, and the text is just
        /// "ver. ".
        /// </summary>
        public string Version =>
            $"ver. {Assembly.GetExecutingAssembly().GetName().Version?.ToString()}";

        public AboutView()
        {
            // DataContext is set before InitializeComponent so bindings to DaldeliaLogo and
            // Version resolve against this page.
            DataContext = this;
            InitializeComponent();

            using (Stream stream =
                Assembly.GetExecutingAssembly().GetManifestResourceStream("Dordetec.Abot.Focuser.Windows.Modern.Assets.SteelGoEULA.rtf"))
            {
                // Inserts the RTF at the box's current selection; the using block disposes the
                // stream once loading ends.
                eulaRichBox.Selection.Load(stream, DataFormats.Rtf);
            }
            
        }
        

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Passes the link's URI to Process.Start so the shell opens it.
            Process.Start(e.Uri.ToString());
        }
    }
}
