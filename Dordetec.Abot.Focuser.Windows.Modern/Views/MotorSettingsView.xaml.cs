/*
 * Code-behind for a WPF user control over the FocuserViewModel taken from the service locator at
 * construction. The view model is kept in a dependency property, and ReactiveUI copies its value
 * into DataContext, which is what the XAML bindings read.
 */
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;

namespace Dordetec.Abot.Focuser.Windows.Modern.Views
{
    public partial class MotorSettingsView : UserControl, IViewFor<FocuserViewModel>, IActivatableView
    {
        // DependencyProperty stuff required by IViewFor
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
          "ViewModel",
          typeof(FocuserViewModel),
          typeof(MotorSettingsView));

        public MotorSettingsView()
        {
            InitializeComponent();

            ViewModel = Locator.Provider.GetService<FocuserViewModel>();
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext);
        }

        public FocuserViewModel ViewModel
        {
            get {
                // CheckAccess is true on the thread that owns the control; any other caller waits
                // while the Dispatcher reads the value.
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
            // Lets ReactiveUI assign an untyped view model; the cast requires a FocuserViewModel.
            set { ViewModel = (FocuserViewModel)value; }
        }
    }
}
