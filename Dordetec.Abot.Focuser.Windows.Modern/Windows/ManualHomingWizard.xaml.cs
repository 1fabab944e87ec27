/*
 * Code-behind for a setup wizard window. It takes its view model from the service provider and
 * mirrors it into DataContext so the XAML bindings follow it. Its handlers pass button and
 * combo-box events to the view model: refreshing and identifying ports, choosing a port,
 * disconnecting the shared FocuserViewModel, and finishing setup. Identifying may first show a
 * handshake warning dialog that can cancel the action.
 */
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace Dordetec.Abot.Focuser.Windows.Modern.Windows
{
    public partial class ManualHomingWizard : ModernWindow, IViewFor<ManualHomingWizardViewModel>, IActivatableView
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(ManualHomingWizardViewModel), typeof(ManualHomingWizard));

        public ManualHomingWizardViewModel ViewModel
        {
            get
            {
                // DependencyObject values can only be read on their owning thread, so calls from
                // other threads are marshalled synchronously through Dispatcher.Invoke; the setter
                // does no such marshalling.
                if (Dispatcher.CheckAccess())
                    return (ManualHomingWizardViewModel)GetValue(ViewModelProperty);
                else
                    return Dispatcher.Invoke(() => (ManualHomingWizardViewModel)GetValue(ViewModelProperty));
            }
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (ManualHomingWizardViewModel)value; }

        public ManualHomingWizard()
        {
            InitializeComponent();
            ViewModel = Locator.Provider.GetService<ManualHomingWizardViewModel>();
            // Binding through WhenAnyValue keeps DataContext in step whenever ViewModel is
            // replaced, not just once at construction.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext);
        }

        private void RefreshPorts(object sender, RoutedEventArgs e)
        {
            ViewModel.RefreshPorts();
            // Clears the typed text so the box does not keep a port name from before the refresh.
            portsComboBox.Text = string.Empty;
        }

        private void SettingsSelected(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it as accepted; the
            // setup flag is still set afterwards within this handler.
            DialogResult = true;
            ViewModel.Plugin.Plugin.Settings.SetupFinished = true;
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.IsDisconnected)
            {
                await Locator.Provider.GetService<FocuserViewModel>().Disconnect.Execute();
                // Disconnect may return before the state changes, so wait for IsConnected to turn
                // false, or find it false already, before marking the wizard disconnected.
                await Locator.Provider.GetService<FocuserViewModel>().WhenAnyValue(vm => vm.IsConnected).FirstAsync(isConnected => !isConnected);
                ViewModel.IsDisconnected = true;
            }
        }

        private void PortsComboBoxTextChanged(object sender, RoutedEventArgs e)
        {
            // An index of -1 means the text was typed rather than picked, so the raw text becomes
            // the port name; otherwise the name is read from Ports at the same index, so the items
            // and Ports must stay in the same order.
            if (portsComboBox.SelectedIndex == -1)
            {
                ViewModel.PortName = portsComboBox.Text;
            }
            else
            {
                ViewModel.PortName = ViewModel.Ports[portsComboBox.SelectedIndex].Name;
            }
        }

        private async void IdentifyButtonClick(object sender, RoutedEventArgs e)
        {
            var settings = ViewModel.Plugin.Plugin.Settings.UISettings;
            bool result;
            // With the warning enabled, the modal dialog's Result decides whether to continue; a
            // false result returns before identification starts.
            if (settings.ShowPortHandshakeWarning)
            {
                var handshakeWarningWindow = new HandshakeWarningWindow(settings);
                handshakeWarningWindow.ShowDialog();
                result = handshakeWarningWindow.Result;
            }
            else result = true;
            if (!result) return;
            await ViewModel.IdentifyPortsAsync();
            portsComboBox.Text = string.Empty;
        }
    }
}
