using System.Windows;
using System.Windows.Controls;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    /// <summary>
    /// One panel of a ModernPanelStack: an element under a title that may be hidden.
    /// </summary>
    public class ModernPanelChild
    {
        public string Title { get; set; }

        public Visibility TitleVisibility { get; set; } = Visibility.Visible;

        public UIElement Element { get; set; }
    }

    /// <summary>
    /// Lays panels side by side, each under its title, on the window background.
    /// </summary>
    public class ModernPanelStack : StackPanel
    {
        public ModernPanelStack()
        {
            Orientation = Orientation.Horizontal;
            SetResourceReference(BackgroundProperty, "WindowBackground");
        }

        public void Add(ModernPanelChild child)
        {
            var panel = new DockPanel { Margin = new Thickness(8) };
            var title = new TextBlock { Text = child.Title, Visibility = child.TitleVisibility, FontWeight = FontWeights.Bold };
            DockPanel.SetDock(title, Dock.Top);
            panel.Children.Add(title);
            panel.Children.Add(child.Element);
            Children.Add(panel);
        }
    }
}
