/*
 * Code-behind for a WPF user control that shows the WizardSettingsViewModel resolved from the
 * service locator at construction. The view model lives in a dependency property, and a ReactiveUI
 * binding copies it into DataContext so the XAML bindings reach it. A routed-event handler
 * forwards port changes to the view model.
 */
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dordetec.Abot.Focuser.Windows.Modern.Views
{
    public partial class CommunicationView : UserControl, IViewFor<WizardSettingsViewModel>, IActivatableView
    {
        // DependencyProperty stuff required by IViewFor
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
          "ViewModel",
          typeof(WizardSettingsViewModel),
          typeof(CommunicationView));

        public CommunicationView()
        {
            InitializeComponent();

            ViewModel = Locator.Provider.GetService<WizardSettingsViewModel>();
            // Keeps DataContext equal to ViewModel, including replacements made later through
            // IViewFor.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext);
        }

        public WizardSettingsViewModel ViewModel
        {
            get {
                // GetValue is only allowed on the control's own thread, so callers on other
                // threads read synchronously through the Dispatcher.
                if (Dispatcher.CheckAccess())
                    return (WizardSettingsViewModel)GetValue(ViewModelProperty);
                else
                    return Dispatcher.Invoke(() => (WizardSettingsViewModel)GetValue(ViewModelProperty));
            }
            set
            { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (WizardSettingsViewModel)value; }
        }

        private void ChangePort(object sender, RoutedEventArgs e)
        {
            ViewModel.ChangePort();
        }
    }
}
