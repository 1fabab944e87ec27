/*
 * Wizard window that takes two motor step readings from the focuser for gear ratio calibration.
 * Leaving the intro page runs ChangeToSteps. Leaving the first and second pages stores the current
 * MotorSteps as LowerSteps and UpperSteps, so the pages must be passed in that order. The Connect
 * and MoveTo controls run commands on the FocuserViewModel held by this wizard's view model.
 */
using System;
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
	/// Interaction logic for GearRatioCalibrationWizard.xaml
	/// </summary>
	public partial class GearRatioCalibrationWizard : ModernWindow, IViewFor<GearRatioWizardViewModel>
	{
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register(nameof(ViewModel), typeof(GearRatioWizardViewModel), typeof(GearRatioCalibrationWizard));

		public GearRatioWizardViewModel ViewModel
		{
			get
			{
				if (Dispatcher.CheckAccess())
				{
					return (GearRatioWizardViewModel)GetValue(ViewModelProperty);
				}

				return Dispatcher.Invoke(() => (GearRatioWizardViewModel)GetValue(ViewModelProperty));
			}

			set => SetValue(ViewModelProperty, value);
		}

		object IViewFor.ViewModel
		{
			get => ViewModel;
			set => ViewModel = (GearRatioWizardViewModel)value;
		}

		public GearRatioCalibrationWizard()
		{
			InitializeComponent();
			ViewModel = Locator.Provider.GetService<GearRatioWizardViewModel>();

			this.WhenAnyValue(x => x.ViewModel)
				.BindTo
				(
					this,
					x => x.DataContext
				);
		}

		private void IntroPage_Leave(object sender, RoutedEventArgs e)
		{
			// Execute returns an observable, and the command runs only once Subscribe is called on
			// it.
			ViewModel.FocuserViewModel.ChangeToSteps.Execute().Subscribe();
		}

		private void Page1_Leave(object sender, RoutedEventArgs e)
		{
			// This is the reading taken after the user moves the focuser on the first page; the
			// second page stores its reading the same way as the upper value.
			ViewModel.LowerSteps = ViewModel.FocuserViewModel.MotorSteps;
		}

		private void Page2_Leave(object sender, RoutedEventArgs e)
		{
			ViewModel.UpperSteps = ViewModel.FocuserViewModel.MotorSteps;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.FocuserViewModel.Connect.Execute().Subscribe();
		}

		private void MoveTo_KeyDown(object sender, KeyEventArgs e)
		{
			// Only the Return key starts the move; other keys are left alone.
			if (e.Key == Key.Return)
			{
				ViewModel.FocuserViewModel.MoveTo.Execute().Subscribe();
			}
		}
	}
}
