// Stand-in for Xceed.Wpf.Toolkit.WizardPage: one page of a Wizard; raises Leave when left, and CanFinish
// (true unless set) gates the Wizard's Finish button while the page is shown.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class WizardPage : ContentControl
    {
        public static readonly RoutedEvent LeaveEvent = EventManager.RegisterRoutedEvent(
            nameof(Leave), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WizardPage));

        public static readonly DependencyProperty CanFinishProperty = DependencyProperty.Register(
            nameof(CanFinish), typeof(bool), typeof(WizardPage), new PropertyMetadata(true, (d, e) => System.Windows.Input.CommandManager.InvalidateRequerySuggested()));

        public bool CanFinish
        {
            get => (bool)GetValue(CanFinishProperty);
            set => SetValue(CanFinishProperty, value);
        }

        public event RoutedEventHandler Leave
        {
            add => AddHandler(LeaveEvent, value);
            remove => RemoveHandler(LeaveEvent, value);
        }
    }
}
