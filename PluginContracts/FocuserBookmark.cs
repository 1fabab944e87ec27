/*
 * Holds one saved focuser position as a serializable, observable object. Every setter goes through
 * RaiseAndSetIfChanged, so PropertyChanged fires only when the new value differs from the stored
 * one.
 */
using ReactiveUI;
using System.Runtime.Serialization;

namespace PluginContracts {
    [DataContract]
    public class FocuserBookmark : ReactiveObject {
        private string name;
        /// <summary>
        /// These are nullable so a bookmark can leave the step count, millimetre position or
        /// temperature unset instead of storing zero.
        /// </summary>
        private int? stepsCount;
        private double? positionMillimeters;
        private double? temperature;
        private string filterName;
        /// <summary>
        /// This is a plain flag, and nothing in this class keeps it unique among bookmarks.
        /// </summary>
        private bool isBest;

        [DataMember]
        public string Name {
            get => name;
            set => this.RaiseAndSetIfChanged(ref name, value);
        }

        [DataMember]
        public int? StepsCount {
            get => stepsCount;
            set => this.RaiseAndSetIfChanged(ref stepsCount, value);
        }

        [DataMember]
        public double? PositionMillimeters {
            get => positionMillimeters;
            set => this.RaiseAndSetIfChanged(ref positionMillimeters, value);
        }

        [DataMember]
        public double? Temperature {
            get => temperature;
            set => this.RaiseAndSetIfChanged(ref temperature, value);
        }

        [DataMember]
        public string FilterName {
            get => filterName;
            set => this.RaiseAndSetIfChanged(ref filterName, value);
        }

        [DataMember]
        public bool IsBest {
            get => isBest;
            set => this.RaiseAndSetIfChanged(ref isBest, value);
        }
    }
}
