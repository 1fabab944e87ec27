/*
 * Code-behind for a WPF user control backed by the FocuserViewModel obtained from the service
 * locator during construction. The model is held in a dependency property, and ReactiveUI mirrors
 * it into DataContext so the XAML bindings always read the current model.
 */
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;

namespace Dordetec.Abot.Focuser.Windows.Modern.Views
{
    public partial class TemperatureCompensationSettingsView : UserControl, IViewFor<FocuserViewModel>, IActivatableView
    {
        // DependencyProperty stuff required by IViewFor
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
          "ViewModel",
          typeof(FocuserViewModel),
          typeof(TemperatureCompensationSettingsView));

        public TemperatureCompensationSettingsView()
        {
            InitializeComponent();

            ViewModel = Locator.Provider.GetService<FocuserViewModel>();
            // WhenAnyValue emits the current value at once, so DataContext is set before the
            // constructor returns.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext);
        }

        public FocuserViewModel ViewModel
        {
            get {
                if (Dispatcher.CheckAccess())
                    return (FocuserViewModel)GetValue(ViewModelProperty);
                else
                    return Dispatcher.Invoke(() => (FocuserViewModel)GetValue(ViewModelProperty));
            }
            // Writing here raises the change that the constructor's binding forwards to
            // DataContext.
            set
            { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (FocuserViewModel)value; }
        }
    }
}
