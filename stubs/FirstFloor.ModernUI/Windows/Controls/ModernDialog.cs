// Stand-in for FirstFloor.ModernUI.Windows.Controls.ModernDialog: only ShowMessage, shown as a WPF message box.
using System.Windows;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public static class ModernDialog
    {
        public static MessageBoxResult ShowMessage(string text, string title, MessageBoxButton button)
        {
            return MessageBox.Show(text, title, button);
        }
    }
}
