using System.Windows.Controls;

namespace Dordetec.Abot.Focuser.Windows.Modern.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// No view model or DataContext is set here; bindings depend on what the XAML or the parent
        /// supplies.
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
