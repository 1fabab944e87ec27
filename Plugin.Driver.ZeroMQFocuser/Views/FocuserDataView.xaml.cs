using System.Windows.Controls;

namespace Plugin.Driver.BaaderSteelDriveFocuser80mm.Views
{
    /// <summary>
    /// The plugin's 2D view; it binds to the view model it is placed in.
    /// </summary>
    public partial class FocuserDataView : UserControl
    {
        public FocuserDataView()
        {
            InitializeComponent();
        }
    }
}
