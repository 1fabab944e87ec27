// Stand-in for FirstFloor.ModernUI.Windows.Controls.ModernWindow: a plain WPF window that takes its
// background and text colours from the theme resources AppearanceManager installs.
using System.Windows;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernWindow : Window
    {
        public ModernWindow()
        {
            SetResourceReference(BackgroundProperty, "WindowBackground");
            SetResourceReference(ForegroundProperty, "WindowText");
        }
    }
}
