/*
 * Holds the serializable, observable configuration for one plugin: connection details, temperature
 * compensation coefficients, override and setup flags, a variables dump, free-form extra settings,
 * focuser bookmarks and UI layout. Scalar properties raise PropertyChanged through
 * RaiseAndSetIfChanged only when their value changes. The three get-only members are created with
 * the object and can only be edited in place, never replaced.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace PluginContracts {
    [DataContract]
    public class Settings : ReactiveObject {
        private string pluginName;
        private string configName;
        private string port;
        private bool isAutoconnecting;
        private bool initialOverridePerformed;
        private bool isTemperatureCompensationEnabled;
        /// <summary>
        /// The two coefficients are stored as given; nothing here combines them or checks
        /// IsTemperatureCompensationEnabled.
        /// </summary>
        private double temperatureCoefficientA;
        private double temperatureCoefficientB;
        private bool isOverrideEnabled;
        /// <summary>
        /// Until it is assigned, this holds default(DateTimeOffset), which equals
        /// DateTimeOffset.MinValue.
        /// </summary>
        private DateTimeOffset lastOverrideEnabledTime;
        private bool requiresStepLengthCallibration;
        private bool requiresLimitsOverrideSetup;
        private bool setupFinished;
        /// <summary>
        /// The dictionary is replaced as a whole: assigning a new one raises a notification, but
        /// the read-only interface gives no way to edit the current one in place.
        /// </summary>
        private IReadOnlyDictionary<string, string> variablesDump;

        [DataMember]
        public string PluginName {
            get => pluginName;
            set => this.RaiseAndSetIfChanged(ref pluginName, value);
        }

        [DataMember]
        public IReadOnlyDictionary<string, string> VariablesDump {
            get => variablesDump;
            set => this.RaiseAndSetIfChanged(ref variablesDump, value);
        }

        [DataMember]
        public bool SetupFinished {
            get => setupFinished;
            set => this.RaiseAndSetIfChanged(ref setupFinished, value);
        }

        [DataMember]
        public bool InitialOverridePerformed {
            get => initialOverridePerformed;
            set => this.RaiseAndSetIfChanged(ref initialOverridePerformed, value);
        }

        [DataMember]
        public string ConfigName {
            get => configName;
            set => this.RaiseAndSetIfChanged(ref configName, value);
        }

        [DataMember]
        public string Port {
            get => port;
            set => this.RaiseAndSetIfChanged(ref port, value);
        }

        [DataMember]
        public bool IsAutoconnecting {
            get => isAutoconnecting;
            set => this.RaiseAndSetIfChanged(ref isAutoconnecting, value);
        }

        [DataMember]
        public bool IsTemperatureCompensationEnabled {
            get => isTemperatureCompensationEnabled;
            set => this.RaiseAndSetIfChanged(ref isTemperatureCompensationEnabled, value);
        }

        [DataMember]
        public double TemperatureCoefficientA {
            get => temperatureCoefficientA;
            set => this.RaiseAndSetIfChanged(ref temperatureCoefficientA, value);
        }

        [DataMember]
        public double TemperatureCoefficientB {
            get => temperatureCoefficientB;
            set => this.RaiseAndSetIfChanged(ref temperatureCoefficientB, value);
        }

        [DataMember]
        public bool IsOverrideEnabled {
            get => isOverrideEnabled;
            set => this.RaiseAndSetIfChanged(ref isOverrideEnabled, value);
        }

        [DataMember]
        public DateTimeOffset LastOverrideEnabledTime {
            get => lastOverrideEnabledTime;
            set => this.RaiseAndSetIfChanged(ref lastOverrideEnabledTime, value);
        }

        [DataMember]
        public bool RequiresStepLengthCallibration {
            get => requiresStepLengthCallibration;
            set => this.RaiseAndSetIfChanged(ref requiresStepLengthCallibration, value);
        }

        [DataMember]
        public bool RequiresLimitsOverrideSetup {
            get => requiresLimitsOverrideSetup;
            set => this.RaiseAndSetIfChanged(ref requiresLimitsOverrideSetup, value);
        }

        /// <summary>
        /// This is get-only and initialised inline, so it is never null on a constructed Settings.
        /// Additions and removals surface through the collection's own CollectionChanged, not
        /// through Settings.PropertyChanged.
        /// </summary>
        [DataMember]
        public ObservableCollection<MutableKeyValuePair<string, string>> AdditionalSettings { get; }
            = new ObservableCollection<MutableKeyValuePair<string, string>>();

        /// <summary>
        /// This follows the same pattern as AdditionalSettings, and edits to a bookmark's own
        /// properties raise change notifications on that FocuserBookmark, not on this collection.
        /// </summary>
        [DataMember]
        public ObservableCollection<FocuserBookmark> FocuserBookmarks { get; }
            = new ObservableCollection<FocuserBookmark>();

        /// <summary>
        /// It starts with the defaults from the UISettings constructor, and changes inside it
        /// notify on the UISettings instance, not on Settings.
        /// </summary>
        [DataMember]
        public UISettings UISettings { get; } = new UISettings();
    }
}
