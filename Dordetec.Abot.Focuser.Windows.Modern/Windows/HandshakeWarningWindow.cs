/*
 * Asks whether to go on despite the port handshake warning and stores the answer in Result. When
 * the warning is switched off in settings, Result starts as true, so a caller gets true even if
 * the window is never shown.
 */
using System.Windows;
using PluginContracts;

namespace Dordetec.Abot.Focuser.Windows.Modern.Windows
{
	/// <summary>
	/// Interaction logic for HandshakeWarningWindow.xaml
	/// </summary>
	public partial class HandshakeWarningWindow : Window
	{
		private readonly UISettings settings;

		public bool Result { get; private set; }

		public HandshakeWarningWindow(UISettings settings)
		{
			InitializeComponent();

			DataContext = this;
			this.settings = settings;

			Result = !settings.ShowPortHandshakeWarning;
		}

		/// <summary>
		/// This property is write-only, so a binding can only push values into it: true sets
		/// ShowPortHandshakeWarning to false in the settings.
		/// </summary>
		public bool HideInFuture { set => settings.ShowPortHandshakeWarning = !value; }

		private void OnYesButtonClicked(object sender, RoutedEventArgs e)
		{
			Result = true;
			Close();
		}

		private void OnNoButtonClicked(object sender, RoutedEventArgs e)
		{
			Result = false;
			Close();
		}
	}
}
