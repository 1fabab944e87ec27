/*
 * Wizard window for overriding the focuser's position limits. It resolves its view model and the
 * selected plugin from Locator.Provider. It turns the settings' override mode on when asked and
 * off again on finish. It writes the current or maximum position straight to the plugin's focuser,
 * either as a millimetre length or as whole steps, depending on the IsMillimeteters flag.
 */
using System;
using Dranetra;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using PluginContracts;
using System.Windows;
using System.Windows.Input;
using Key = System.Windows.Input.Key;

namespace Dordetec.Abot.Focuser.Windows.Modern.Windows
{
	/// <summary>
	/// Interaction logic for OverrideLimitsWizard.xaml
	/// </summary>
	public partial class OverrideLimitsWizard : ModernWindow, IViewFor<OverrideLimitsWizardViewModel>
	{
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register(nameof(ViewModel), typeof(OverrideLimitsWizardViewModel), typeof(OverrideLimitsWizard));

		public OverrideLimitsWizardViewModel ViewModel
		{
			get
			{
				if (Dispatcher.CheckAccess())
				{
					return (OverrideLimitsWizardViewModel)GetValue(ViewModelProperty);
				}

				return Dispatcher.Invoke(() => (OverrideLimitsWizardViewModel)GetValue(ViewModelProperty));
			}

			set => SetValue(ViewModelProperty, value);
		}

		object IViewFor.ViewModel
		{
			get => ViewModel;
			set => ViewModel = (OverrideLimitsWizardViewModel)value;
		}

		internal SelectedPlugin SelectedPlugin { get; private set; }

		public OverrideLimitsWizard()
		{
			InitializeComponent();
			ViewModel = Locator.Provider.GetService<OverrideLimitsWizardViewModel>();

			this.WhenAnyValue(x => x.ViewModel)
				.BindTo
				(
					this,
					x => x.DataContext
				);

			SelectedPlugin = Locator.Provider.GetService<SelectedPlugin>();
		}

		private void ActivateOverrideMode(object sender, RoutedEventArgs e)
		{
			ViewModel.FocuserViewModel.Settings.IsOverrideEnabled = true;
		}

		private void Wizard_Finish(object sender, RoutedEventArgs e)
		{
			// Finishing returns true to the caller and switches override mode back off.
			DialogResult = true;

			ViewModel.FocuserViewModel.Settings.IsOverrideEnabled = false;
		}

		/// <summary>
		/// An async void event handler, so the message box appears only after the plugin call has
		/// completed.
		/// </summary>
		private async void SetCurrentPosition(object sender, RoutedEventArgs e)
		{
			if (ViewModel.FocuserViewModel.IsMillimeteters)
			{
				// In millimetre mode the entered value is taken as millimetres; for example, 12.5
				// becomes a Length of 12.5 mm.
				var length = global::Dranetra.Data.Length.FromMillimeters(ViewModel.CurrentPosition);
				await SelectedPlugin.Plugin.Focuser.SetPositionAsync(length);
			}
			else
			{
				// The cast truncates toward zero, so an entry of 1234.9 is sent as 1234 steps.
				var currentPosition = (int)ViewModel.CurrentPosition;
				await SelectedPlugin.Plugin.Focuser.SetPositionAsync(currentPosition);
			}

			MessageBox.Show("Current position changed.");
		}

		private async void SetMaxPosition(object sender, RoutedEventArgs e)
		{
			if (ViewModel.FocuserViewModel.IsMillimeteters)
			{
				// The limit follows the same unit rule as the current position: millimetres become
				// a Length, and otherwise the value is truncated to whole steps.
				var length = global::Dranetra.Data.Length.FromMillimeters(ViewModel.MaxPosition);
				await SelectedPlugin.Plugin.Focuser.SetLimitAsync(length);
			}
			else
			{
				var maxPosition = (int)ViewModel.MaxPosition;
				await SelectedPlugin.Plugin.Focuser.SetLimitAsync(maxPosition);
			}

			MessageBox.Show("Max position changed.");
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.FocuserViewModel.Connect.Execute().Subscribe();
		}

		private void MoveTo_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Only the Return key runs MoveTo, and Subscribe is what starts the command.
				ViewModel.FocuserViewModel.MoveTo.Execute().Subscribe();
			}
		}
	}
}
