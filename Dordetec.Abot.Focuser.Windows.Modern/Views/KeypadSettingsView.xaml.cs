/*
 * Code-behind for a WPF user control bound to the FocuserViewModel resolved from the service
 * locator when the control is built. ViewModel is a dependency property, and a ReactiveUI binding
 * copies each value it takes into DataContext so the XAML bindings follow it.
 */
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;

namespace Dordetec.Abot.Focuser.Windows.Modern.Views
{
    public partial class KeypadSettingsView : UserControl, IViewFor<FocuserViewModel>, IActivatableView
    {
        // DependencyProperty stuff required by IViewFor
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
          "ViewModel",
          typeof(FocuserViewModel),
          typeof(KeypadSettingsView));

        public KeypadSettingsView()
        {
            InitializeComponent();

            ViewModel = Locator.Provider.GetService<FocuserViewModel>();
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext);
        }

        public FocuserViewModel ViewModel
        {
            get {
                // Reads from another thread are marshalled to the UI thread with a blocking
                // Dispatcher.Invoke.
                if (Dispatcher.CheckAccess())
                    return (FocuserViewModel)GetValue(ViewModelProperty);
                else
                    return Dispatcher.Invoke(() => (FocuserViewModel)GetValue(ViewModelProperty));
            }
            set
            { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of another type throws InvalidCastException; null passes through.
            set { ViewModel = (FocuserViewModel)value; }
        }
    }
}
