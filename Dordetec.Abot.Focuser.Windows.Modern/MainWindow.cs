/*
 * Hosts the focuser's main window. It resolves the FocuserViewModel from the service provider,
 * gives the view model a reference to itself, keeps DataContext following the ViewModel property,
 * and hides or shows itself as the view model's IsCompactView changes. On close it disposes the
 * view model and the plugin manager taken from the provider, then shuts the application down and
 * exits the process.
 */
using System;
using FirstFloor.ModernUI.Windows.Controls;
using Dordetec.Abot.Focuser.Windows.Modern.Managers;
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using Dordetec.Logging.Interfaces;
using PluginContracts;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System.Management;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : ModernWindow, IViewFor<FocuserViewModel>
	{
		private readonly IServiceProvider provider;

		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register(nameof(ViewModel), typeof(FocuserViewModel), typeof(MainWindow));

		public FocuserViewModel ViewModel
		{
			get => (FocuserViewModel)GetValue(ViewModelProperty);
			set => SetValue(ViewModelProperty, value);
		}

		object IViewFor.ViewModel
		{
			get => ViewModel;
			set => ViewModel = (FocuserViewModel)value;
		}

		public MainWindow(IServiceProvider provider)
		{
			this.provider = provider;
			InitializeComponent();
			ViewModel = provider.GetService<FocuserViewModel>();
			// The overlays of FullView and CompactView are laid over this window's content.
			ViewModel.Content = this;

			this.WhenAnyValue(x => x.ViewModel)
				.BindTo
				(
				this,
					x => x.DataContext
				);

			// A null IsCompactView leaves visibility as it is; true hides this window and false
			// shows it again.
			this.ObservableForProperty<MainWindow, bool?>(x => x.ViewModel.IsCompactView).Value()
				.Subscribe(
					isCompactView =>
						{
							if (isCompactView.HasValue)
							{
								if (isCompactView.Value)
								{
									Hide();
								}
								else
								{
									Show();
								}
							}
						});
		}

		private void ModernWindow_Closed(object sender, EventArgs e)
		{
			// The view model and plugin manager are disposed before Shutdown, and then Exit ends
			// the process with code 0.
			provider.GetService<FocuserViewModel>()?.Dispose();
			provider.GetService<PluginManager>()?.Dispose();
			Application.Current.Shutdown();
			Environment.Exit(0);
		}
	}
}
