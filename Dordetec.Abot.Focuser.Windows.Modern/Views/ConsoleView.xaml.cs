/*
 * Code-behind for a console panel: it resolves a StringConsoleViewModel from Locator.Provider and
 * mirrors it into DataContext for the XAML bindings. A scroll handler turns the attached
 * auto-scroll flag off once the view leaves the bottom.
 */
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Dordetec.Abot.Focuser.Windows.Modern.Infrastructure.AttachedProperties;
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Dordetec.Abot.Focuser.Windows.Modern.Views
{
    /// <summary>
    /// Interaction logic for ConsoleView.xaml
    /// </summary>
    public partial class ConsoleView : UserControl, IViewFor<StringConsoleViewModel>
    {
        public ConsoleView()
        {
            InitializeComponent();

            ViewModel = Locator.Provider.GetService<StringConsoleViewModel>();

            // WhenAnyValue emits the current value and then every later change, so any
            // reassignment of ViewModel also replaces DataContext.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext);
        }

        public StringConsoleViewModel ViewModel
        {
            get
            {
                // GetValue must run on the dispatcher's thread. From another thread, Invoke
                // marshals the read and blocks the caller until the UI thread returns the value.
                if (Dispatcher.CheckAccess())
                    return (StringConsoleViewModel)GetValue(ViewModelProperty);
                else
                    return Dispatcher.Invoke(() =>
                    {
                        return (StringConsoleViewModel)GetValue(ViewModelProperty);
                    });
            }
            set { SetValue(ViewModelProperty, value); }
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(StringConsoleViewModel), typeof(ConsoleView));

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (StringConsoleViewModel)value; }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            // The offset equals ScrollableHeight only at the bottom. Any other position clears the
            // flag, and this handler never sets it back to true.
            if (scrollViewer.VerticalOffset != scrollViewer.ScrollableHeight)
            {
                scrollViewer.SetValue(ScrollViewerAutoScroll.AutoScrollProperty, false);
            }
        }
    }
}
