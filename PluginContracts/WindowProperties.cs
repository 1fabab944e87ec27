/*
 * Holds the observable, serializable main window position, size and state, which default to a 1500
 * by 700 window at 0,0 in the Normal state.
 */
using ReactiveUI;
using System.Runtime.Serialization;
using System.Windows;

namespace PluginContracts {
    [DataContract]
    public class WindowProperties : ReactiveObject {
        private double top;
        private double left;
        private double width;
        private double height;
        private WindowState state;

        /// <summary>
        /// State Normal, Top 0 and Left 0 equal the fields' zero defaults, so only the Width and
        /// Height assignments change a value and raise PropertyChanged. With no subscribers yet,
        /// those notifications have no visible effect.
        /// </summary>
        public WindowProperties() {
            State = WindowState.Normal;
            Top = 0d;
            Left = 0d;
            Width = 1500;
            Height = 700;
        }

        [DataMember]
        public double Top {
            get => top;
            set => this.RaiseAndSetIfChanged(ref top, value);
        }

        [DataMember]
        public double Left {
            get => left;
            set => this.RaiseAndSetIfChanged(ref left, value);
        }

        [DataMember]
        public double Width {
            get => width;
            set => this.RaiseAndSetIfChanged(ref width, value);
        }

        [DataMember]
        public double Height {
            get => height;
            set => this.RaiseAndSetIfChanged(ref height, value);
        }

        [DataMember]
        public WindowState State {
            get => state;
            set => this.RaiseAndSetIfChanged(ref state, value);
        }
    }
}
