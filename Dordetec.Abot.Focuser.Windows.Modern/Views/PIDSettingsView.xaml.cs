/*
 * Code-behind for a WPF user control that presents the FocuserViewModel resolved from the service
 * locator. It stores that model in a dependency property and uses a ReactiveUI WhenAnyValue
 * binding to keep DataContext pointed at it, so replacing the model rebinds the XAML.
 */
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Dordetec.Abot.Focuser.Windows.Modern.Views
{
    public partial class PIDSettingsView : UserControl, IViewFor<FocuserViewModel>, IActivatableView
    {
        // DependencyProperty stuff required by IViewFor
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
          "ViewModel",
          typeof(FocuserViewModel),
          typeof(PIDSettingsView));

        public PIDSettingsView()
        {
            InitializeComponent();

            ViewModel = Locator.Provider.GetService<FocuserViewModel>();
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext);
        }

        public FocuserViewModel ViewModel
        {
            get {
                // GetValue throws when called off the owning thread, so background readers make a
                // synchronous hop through Dispatcher.Invoke.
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
            // Returns the typed property, so both routes read the same dependency property value.
            get { return ViewModel; }
            set { ViewModel = (FocuserViewModel)value; }
        }
    }
}
