using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using global::Dranetra.Devices;
using OxyPlot;
using ReactiveUI;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    public partial class FocuserViewModel : ReactiveObject, IDisposable
    {
        private string connectResponse;
        private object content;

        /// <summary>
        /// The last error a command reported, shown in the status bar.
        /// </summary>
        public string ConnectResponse
        {
            get => connectResponse;
            set => this.RaiseAndSetIfChanged(ref connectResponse, value);
        }

        /// <summary>
        /// The window hosting the full view; CompactView and FullView lay their overlays over its
        /// content panel.
        /// </summary>
        public object Content
        {
            get => content;
            set => this.RaiseAndSetIfChanged(ref content, value);
        }

        /// <summary>
        /// Position in millimetres against the local time (as an OLE Automation date).
        /// </summary>
        public ObservableCollection<DataPoint> Position40mmData { get; } = new ObservableCollection<DataPoint>();

        public ObservableCollection<BookmarkViewModel> PositionBookmarks { get; } = new ObservableCollection<BookmarkViewModel>();

        /// <summary>
        /// Reads the connection and safe state from the focuser, so the flags match the device after
        /// a command, whether it succeeded or not. Without a focuser the state is Disconnected.
        /// While the streams are unbound (after a Disconnect) the connection flags are left as
        /// PerformDisconnect set them: the client reports Disconnected only a while later.
        /// </summary>
        public Task TryUpdateStates()
        {
            var focuser = selected.Plugin?.Focuser;
            if (focuser == null || dataStreamDisposable != null)
            {
                ConnectionState = focuser?.ConnectionState ?? ConnectionState.Disconnected;
                IsConnected = ConnectionState == ConnectionState.Connected;
            }
            IsInSafeState = focuser?.IsInSafeState ?? false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// A position in millimetres as whole motor steps, e.g. "1500 steps" for 7.5 mm at
        /// 0.005 mm per step; without a known step length the millimetres are given.
        /// </summary>
        public string GetStepsString(double position)
        {
            var stepMillimeters = StepLength.Millimeters;
            return stepMillimeters > 0
                ? $"{Math.Round(position / stepMillimeters):0} steps"
                : $"{position:0.###} mm";
        }
    }
}
