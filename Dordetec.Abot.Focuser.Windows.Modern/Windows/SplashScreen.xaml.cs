/*
 * Window whose only logic is loading its XAML layout.
 */
using System.Windows;

namespace Dordetec.Abot.Focuser.Windows.Modern.Windows
{
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
        }
    }
}
