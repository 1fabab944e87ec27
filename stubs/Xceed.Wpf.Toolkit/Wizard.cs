// Stand-in for Xceed.Wpf.Toolkit.Wizard: shows its WizardPages one at a time with Back, Next and Finish
// buttons; Finish is offered on the last page while its CanFinish holds. Leaving a page raises its Leave
// event; Finish raises Leave on the last page, then Finish, and then closes the parent window with
// DialogResult true unless a Finish handler has already closed it.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class Wizard : ItemsControl
    {
        public static readonly RoutedCommand FinishCommand = new RoutedCommand("Finish", typeof(Wizard));

        public static readonly RoutedEvent FinishEvent = EventManager.RegisterRoutedEvent(
            nameof(Finish), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));

        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register(
            nameof(CurrentPage), typeof(WizardPage), typeof(Wizard));

        public event RoutedEventHandler Finish
        {
            add => AddHandler(FinishEvent, value);
            remove => RemoveHandler(FinishEvent, value);
        }

        public WizardPage CurrentPage
        {
            get => (WizardPage)GetValue(CurrentPageProperty);
            set => SetValue(CurrentPageProperty, value);
        }

        public Wizard()
        {
            Template = BuildTemplate();
            // Next and Back depend only on the page index. There is no per-page gate like Xceed's
            // CanSelectNextPage and CanSelectPreviousPage.
            CommandBindings.Add(new CommandBinding(NavigationCommands.NextPage, (s, e) => Move(1), (s, e) => e.CanExecute = Index + 1 < Pages.Length));
            CommandBindings.Add(new CommandBinding(NavigationCommands.PreviousPage, (s, e) => Move(-1), (s, e) => e.CanExecute = Index > 0));
            CommandBindings.Add(new CommandBinding(FinishCommand, (s, e) => OnFinish(), (s, e) => e.CanExecute = Pages.Length > 0 && Index == Pages.Length - 1 && CurrentPage.CanFinish));
            Loaded += (s, e) => { if (CurrentPage == null && Pages.Length > 0) Show(Pages[0]); };
        }

        private WizardPage[] Pages => Items.OfType<WizardPage>().ToArray();

        private int Index => System.Array.IndexOf(Pages, CurrentPage);

        private void Move(int delta)
        {
            // The page being shown gets no Enter event, which Xceed's WizardPage raises when it
            // becomes current.
            CurrentPage?.RaiseEvent(new RoutedEventArgs(WizardPage.LeaveEvent, CurrentPage));
            Show(Pages[Index + delta]);
        }

        private void Show(WizardPage page)
        {
            CurrentPage = page;
            CommandManager.InvalidateRequerySuggested();
        }

        private void OnFinish()
        {
            CurrentPage?.RaiseEvent(new RoutedEventArgs(WizardPage.LeaveEvent, CurrentPage));
            RaiseEvent(new RoutedEventArgs(FinishEvent, this));
            var window = Window.GetWindow(this);
            if (window != null && window.DialogResult != true && window.IsVisible)
            {
                try
                {
                    window.DialogResult = true;
                }
                catch (System.InvalidOperationException)
                {
                    // Not shown as a dialog.
                    window.Close();
                }
            }
        }

        private static ControlTemplate BuildTemplate()
        {
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            var buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(DockPanel.DockProperty, Dock.Bottom);
            buttons.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            buttons.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            // Only Back, Next and Finish are built. Xceed's Wizard also shows Cancel and Help
            // buttons by default.
            foreach (var (text, command) in new (string, ICommand)[] { ("< Back", NavigationCommands.PreviousPage), ("Next >", NavigationCommands.NextPage), ("Finish", FinishCommand) })
            {
                var button = new FrameworkElementFactory(typeof(Button));
                button.SetValue(ContentControl.ContentProperty, text);
                button.SetValue(Button.CommandProperty, command);
                button.SetValue(MarginProperty, new Thickness(4));
                button.SetValue(MinWidthProperty, 75d);
                buttons.AppendChild(button);
            }
            dock.AppendChild(buttons);
            var page = new FrameworkElementFactory(typeof(ContentPresenter));
            page.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding(nameof(CurrentPage)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            dock.AppendChild(page);
            return new ControlTemplate(typeof(Wizard)) { VisualTree = dock };
        }
    }
}
