// Stand-in for Xceed.Wpf.Toolkit.WizardPage: one page of a Wizard; raises Enter when shown and Leave when left.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class WizardPage : ContentControl
    {
        public static readonly RoutedEvent EnterEvent = EventManager.RegisterRoutedEvent(
            nameof(Enter), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WizardPage));

        public static readonly RoutedEvent LeaveEvent = EventManager.RegisterRoutedEvent(
            nameof(Leave), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WizardPage));

        public event RoutedEventHandler Enter
        {
            add => AddHandler(EnterEvent, value);
            remove => RemoveHandler(EnterEvent, value);
        }

        public event RoutedEventHandler Leave
        {
            add => AddHandler(LeaveEvent, value);
            remove => RemoveHandler(LeaveEvent, value);
        }
    }
}
