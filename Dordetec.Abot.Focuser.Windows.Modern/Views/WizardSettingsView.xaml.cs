/*
 * Code-behind for the WPF control that starts the setup wizards. Besides its own
 * WizardSettingsViewModel, which it mirrors into DataContext, it resolves the FocuserViewModel and
 * SelectedPlugin from the service locator so the handlers can act on them. Each handler opens a
 * wizard window modally. Homing copies the wizard's settings and theme into the focuser view
 * model, calibration writes a step length to the selected focuser, and the limits override only
 * shows its dialog.
 */
using Dranetra.Data;
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using Dordetec.Abot.Focuser.Windows.Modern.Windows;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dordetec.Abot.Focuser.Windows.Modern.Views
{
    public partial class WizardSettingsView : UserControl, IViewFor<WizardSettingsViewModel>, IActivatableView
    {
        // DependencyProperty stuff required by IViewFor
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
          "ViewModel",
          typeof(WizardSettingsViewModel),
          typeof(WizardSettingsView));

        public WizardSettingsView()
        {
            InitializeComponent();

            ViewModel = Locator.Provider.GetService<WizardSettingsViewModel>();
            FocuserViewModel = Locator.Provider.GetService<FocuserViewModel>();
            // These two are not bound to the XAML; they are kept only for the wizard handlers
            // below.
            SelectedPlugin = Locator.Provider.GetService<SelectedPlugin>();
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext);
        }

        public WizardSettingsViewModel ViewModel
        {
            get {
                if (Dispatcher.CheckAccess())
                    return (WizardSettingsViewModel)GetValue(ViewModelProperty);
                else
                    return Dispatcher.Invoke(() => (WizardSettingsViewModel)GetValue(ViewModelProperty));
            }
            set
            { SetValue(ViewModelProperty, value); }
        }

        public FocuserViewModel FocuserViewModel { get; private set; }
        internal SelectedPlugin SelectedPlugin { get; private set; }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (WizardSettingsViewModel)value; }
        }

        private void ManualHomingSelected(object sender, RoutedEventArgs e)
        {
            var homingWindow = new ManualHomingWizard();
            // ShowDialog returns a nullable bool, so closing or cancelling the wizard (false or
            // null) leaves the settings untouched.
            if (homingWindow.ShowDialog() == true)
            {
                FocuserViewModel.Settings = homingWindow.ViewModel.Plugin.Plugin.Settings;
                FocuserViewModel.IsCompactView = false;
                // Theme source and accent are applied only when set; Accent is nullable, so Value
                // is read only after the null check.
                if (homingWindow.ViewModel.Plugin.Plugin.Settings.UISettings.ThemeSource != null)
                    FirstFloor.ModernUI.Presentation.AppearanceManager.Current.ThemeSource = homingWindow.ViewModel.Plugin.Plugin.Settings.UISettings.ThemeSource;
                if (homingWindow.ViewModel.Plugin.Plugin.Settings.UISettings.Accent != null)
                    FirstFloor.ModernUI.Presentation.AppearanceManager.Current.AccentColor = homingWindow.ViewModel.Plugin.Plugin.Settings.UISettings.Accent.Value;
            }
        }

        private async void CalibrationSelected(object sender, RoutedEventArgs e)
        {
            var calibrateWindow = new GearRatioCalibrationWizard();
            // The step is persisted only when the wizard was accepted and a plugin is selected;
            // otherwise nothing happens.
            if (calibrateWindow.ShowDialog() == true && SelectedPlugin.IsSelected)
            {
                // Microns from the wizard become a Length, and the message waits until the focuser
                // write completes.
                await SelectedPlugin.Plugin.Focuser.SetStepLengthAsync(Length.FromMicrons(calibrateWindow.ViewModel.StepSizeInMicrons));
                MessageBox.Show($"Step size persisted in the focuser.");
            }
        }

        private void OverrideSelected(object sender, RoutedEventArgs e)
        {
            var overrideWindow = new OverrideLimitsWizard();
            // The dialog result is ignored.
            overrideWindow.ShowDialog();
        }
    }
}
