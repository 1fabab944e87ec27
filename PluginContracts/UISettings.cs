/*
 * Holds observable, serializable UI appearance and layout preferences: theme source, optional
 * accent colour, panel visibility and sizes, main window geometry and a warning toggle, with
 * defaults set by the constructor.
 */
using ReactiveUI;
using System;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace PluginContracts {
    [DataContract]
    public class UISettings : ReactiveObject {
        private Uri themeSource;
        private Color? accent;
        private bool show3D;
        private bool showConsole;
        private double model3DWidth;
        private double consoleHeight;
        private WindowProperties mainWindow;
        private bool showPortHandshakeWarning;

        /// <summary>
        /// The defaults go through the setters: the 3D panel is 600 wide, the console 100 high,
        /// both are shown, there is no accent, the handshake warning is on, and MainWindow gets a
        /// fresh WindowProperties; ThemeSource stays null.
        /// </summary>
        public UISettings() {
            Model3DWidth = 600d;
            ConsoleHeight = 100d;
            Show3D = true;
            ShowConsole = true;
            // Null matches the field's default, so RaiseAndSetIfChanged raises no notification
            // here.
            Accent = null;
            MainWindow = new WindowProperties();
            ShowPortHandshakeWarning = true;
        }

        [DataMember]
        public Uri ThemeSource {
            get => themeSource;
            set => this.RaiseAndSetIfChanged(ref themeSource, value);
        }

        [DataMember]
        public Color? Accent {
            get => accent;
            set => this.RaiseAndSetIfChanged(ref accent, value);
        }

        [DataMember]
        public bool Show3D {
            get => show3D;
            set => this.RaiseAndSetIfChanged(ref show3D, value);
        }

        [DataMember]
        public bool ShowConsole {
            get => showConsole;
            set => this.RaiseAndSetIfChanged(ref showConsole, value);
        }

        [DataMember]
        public double Model3DWidth {
            get => model3DWidth;
            set => this.RaiseAndSetIfChanged(ref model3DWidth, value);
        }

        [DataMember]
        public double ConsoleHeight {
            get => consoleHeight;
            set => this.RaiseAndSetIfChanged(ref consoleHeight, value);
        }

        /// <summary>
        /// Replacing the whole object raises PropertyChanged on UISettings, while moving or
        /// resizing the window raises only on the WindowProperties instance.
        /// </summary>
        [DataMember]
        public WindowProperties MainWindow {
            get => mainWindow;
            set => this.RaiseAndSetIfChanged(ref mainWindow, value);
        }

        [DataMember]
        public bool ShowPortHandshakeWarning {
            get => showPortHandshakeWarning;
            set => this.RaiseAndSetIfChanged(ref showPortHandshakeWarning, value);
        }
    }
}
