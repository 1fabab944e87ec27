using System.Windows.Controls;

namespace Plugin.Driver.BaaderSteelDriveFocuser80mm.Views
{
    /// <summary>
    /// The plugin's 3D view; it binds to the model of the view model it is placed in.
    /// </summary>
    public partial class FocuserModelView : UserControl
    {
        public FocuserModelView()
        {
            InitializeComponent();
        }
    }
}
