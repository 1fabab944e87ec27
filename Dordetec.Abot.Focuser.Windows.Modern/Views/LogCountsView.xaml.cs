/*
 * Code-behind for a WPF user control that displays a StringConsoleViewModel fetched from the
 * service locator in its constructor. The model sits in a dependency property and is mirrored into
 * DataContext, so the XAML binds to whichever model is current.
 */
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;

namespace Dordetec.Abot.Focuser.Windows.Modern.Views
{
    public partial class LogCountsView : UserControl, IViewFor<StringConsoleViewModel>, IActivatableView
    {
        // DependencyProperty stuff required by IViewFor
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
          "ViewModel",
          typeof(StringConsoleViewModel),
          typeof(LogCountsView));

        public LogCountsView()
        {
            InitializeComponent();

            ViewModel = Locator.Provider.GetService<StringConsoleViewModel>();
            // Reacts to every later change of ViewModel too, not only to this first assignment.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext);
        }

        public StringConsoleViewModel ViewModel
        {
            get {
                if (Dispatcher.CheckAccess())
                    return (StringConsoleViewModel)GetValue(ViewModelProperty);
                else
                    return Dispatcher.Invoke(() => (StringConsoleViewModel)GetValue(ViewModelProperty));
            }
            // SetValue is not marshalled, so the setter must run on the control's thread.
            set
            { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (StringConsoleViewModel)value; }
        }
    }
}
