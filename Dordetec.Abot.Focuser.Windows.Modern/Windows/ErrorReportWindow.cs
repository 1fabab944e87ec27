/*
 * Dialog for sending an error report. It takes its ErrorReportViewModel from Locator.Provider at
 * construction and keeps DataContext bound to it. The link and button handlers pass the work on to
 * the view model's methods, and sending the report also closes the dialog.
 */
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using PluginContracts;
using System.Windows;
using System.Windows.Navigation;

namespace Dordetec.Abot.Focuser.Windows.Modern.Windows
{
	/// <summary>
	/// Interaction logic for ErrorReportWindow.xaml
	/// </summary>
	public partial class ErrorReportWindow : ModernWindow, IViewFor<ErrorReportViewModel>
	{
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register(nameof(ViewModel), typeof(ErrorReportViewModel), typeof(ErrorReportWindow));

		public ErrorReportViewModel ViewModel
		{
			get
			{
				// Dependency property values can only be read on the dispatcher's thread, so a
				// caller on any other thread has the read marshalled through a synchronous Invoke.
				if (Dispatcher.CheckAccess())
				{
					return (ErrorReportViewModel)GetValue(ViewModelProperty);
				}

				return Dispatcher.Invoke(() => (ErrorReportViewModel)GetValue(ViewModelProperty));
			}

			set => SetValue(ViewModelProperty, value);
		}

		object IViewFor.ViewModel
		{
			get => ViewModel;
			set => ViewModel = (ErrorReportViewModel)value;
		}

		public ErrorReportWindow()
		{
			InitializeComponent();
			ViewModel = Locator.Provider.GetService<ErrorReportViewModel>();

			this.WhenAnyValue(x => x.ViewModel)
				.BindTo
				(
					this,
					x => x.DataContext
				);
		}

		private void ShowLogs(object sender, RequestNavigateEventArgs e)
		{
			ViewModel.ShowLogs();
		}

		private void ShowPrivacyPolicy(object sender, RequestNavigateEventArgs e)
		{
			ViewModel.ShowPrivacyPolicy();
		}

		private void SendEmailReport(object sender, RoutedEventArgs e)
		{
			ViewModel.SendErrorReport();

			// For a window opened with ShowDialog, setting DialogResult closes it and returns true
			// to the caller.
			DialogResult = true;
		}
	}
}
