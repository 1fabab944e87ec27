/*
 * View model for a manual homing wizard's port step: it lists serial ports, checks a typed port
 * name and writes each valid name into the selected plugin's settings. The constructor wires the
 * validation stream and fills the list. RefreshPorts and IdentifyPortsAsync rebuild the list and
 * hold Busy true while they work. Dispose ends the subscription and the derived property.
 */
using Dranetra.Devices;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using static ReactiveUI.WhenAnyMixin;
using static ReactiveUI.ObservedChangedMixin;
using static ReactiveUI.OAPHCreationHelperMixin;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
	public class ManualHomingWizardViewModel : ReactiveObject
	{
		private readonly CompositeDisposable subscriptions = new CompositeDisposable();

		private readonly ObservableCollection<SerialPortInfo> ports = new ObservableCollection<SerialPortInfo>();

		private SelectedPlugin plugin;

		private bool isDisconnected;

		private string portName = string.Empty;

		private bool busy;

		private readonly ObservableAsPropertyHelper<bool> portNameValid;

		private bool disposed;

		public SelectedPlugin Plugin
		{
			get
			{
				return plugin;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref plugin, value, "Plugin");
			}
		}

		public bool IsDisconnected
		{
			get
			{
				return isDisconnected;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref isDisconnected, value, "IsDisconnected");
			}
		}

		public ObservableCollection<SerialPortInfo> Ports => ports;

		public bool Busy
		{
			get
			{
				return busy;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref busy, value, "Busy");
			}
		}

		public string PortName
		{
			get { return portName; }
			set { this.RaiseAndSetIfChanged(ref portName, value, "PortName"); }
		}

		public ManualHomingWizardViewModel(SelectedPlugin selectedPlugin)
		{
			Plugin = selectedPlugin;

			var portNameSource = this.WhenAnyValue(x => x.PortName)
				.Select((p) =>
				{
					return new { Port = p, Valid = IsPortNameValid(p) };
				});
			// ToProperty assigns the field through its out parameter as well as its return, and
			// PortNameValid starts false, which matches the empty initial PortName.
			portNameValid = portNameSource.Select(x => x.Valid).ToProperty(this, x => x.PortNameValid, out portNameValid, false, false, null);
			// Only valid names reach the settings, so "COM3" is written, while "" or "a/b" leave
			// the previous setting in place.
			subscriptions.Add(
				portNameSource
				.Where(x => x.Valid)
				.Subscribe(x =>
				{
					Plugin.Plugin.Settings.Port = x.Port;
				}));

			// A plugin that has no focuser object counts as disconnected.
			IsDisconnected = Plugin.Plugin.Focuser == null || Plugin.Plugin.Focuser.ConnectionState == ConnectionState.Disconnected;

			this.RefreshPorts();
		}

		

		public void RefreshPorts()
		{
			Busy = true;
			Ports.Clear();
			// Only RefreshPorts lists the virtual entry, always first; IdentifyPortsAsync leaves
			// it out.
			Ports.Add(new SerialPortInfo("VIRTUAL1", true, null));
			foreach (var port in SerialPortInfo.GetSerialPortInfos())
			{
				Ports.Add(port);
			}
			Busy = false;
		}

		public async Task IdentifyPortsAsync()
		{
			Busy = true;
			Ports.Clear();
			foreach (var port in SerialPortInfo.GetSerialPortInfos())
			{
				if (port.IsAccessible)
				{
					// Ports are probed one at a time, so the list grows as each probe ends, and an
					// identified port is added with its description instead of the plain entry.
					var description = await SteelGoIdentifier.TryIdentifyAsync(port.Name);
					if (description != null)
					{
						Ports.Add(new SerialPortInfo(port.Name, true, description));
						continue;
					}
				}
				Ports.Add(port);
			}
			Busy = false;
		}

		public bool PortNameValid
		{
			get
			{
				return portNameValid.Value;
			}
		}

		private static bool IsPortNameValid(string portName)
		{
			return !string.IsNullOrEmpty(portName) && !portName.Contains("/");
		}

		#region IDisposable Support

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~ManualHomingWizardViewModel()
		{
			Dispose(false);
		}

		/// <summary>
		/// The disposed flag turns repeat calls into no-ops, and managed objects are released only
		/// on the Dispose path, not from the finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			if (disposing)
			{
				subscriptions.Dispose();
				portNameValid.Dispose();
			}

			disposed = true;
		}
        #endregion
    }
}
