/*
 * Connects and configures a focuser through a plugin chosen by name, and exposes the focuser state
 * and actions as bindable properties and commands. DeviceToConfig and PerformConnect both start
 * the same way: they dispose the current plugin, take from PluginManager the one whose Name equals
 * Settings.PluginName, and configure it with Settings. DeviceToConfig then connects briefly,
 * exports the device variables into Settings, saves them and disconnects. PerformConnect stays
 * connected: it binds the change streams, pushes any stored variables back to the device, starts
 * movement logging to a CSV file and sends a one-time limit override. Most properties come in
 * pairs, a plain one and a User-prefixed one, and all raise change notifications through
 * ReactiveUI.
 */
using PluginContracts;
using Dordetec.Abot.Focuser.Windows.Modern.Managers;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Dranetra.Devices;
using ReactiveUI;
using Dordetec.Abot.Focuser.Windows.Modern.Infrastructure.Notifications;
using Dordetec.Logging.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    public partial class FocuserViewModel : ReactiveObject, IDisposable
    {
        #region methods

        #region config

        /// <summary>
        /// Uses ConfigureAwait(false) on every await, so the code after the first await may run off
        /// the UI thread; it touches only Settings and the saved config, not UI-bound properties.
        /// </summary>
        public async Task DeviceToConfig()
        {
            // The old plugin is disposed and the field cleared before the lookup. If the lookup
            // below throws, selected.Plugin stays null rather than pointing at a disposed plugin.
            selected.Plugin?.Dispose();
            selected.Plugin = null;

            var pm = services.GetService<PluginManager>();
            // First throws InvalidOperationException when no plugin has a Name equal to
            // Settings.PluginName, and that exception leaves the method before anything is sent.
            selected.Plugin = pm.Plugins.First(p => p.Name == Settings.PluginName);
            // The plugin receives the current Settings before any focuser command is issued.
            selected.Plugin.Configure(Settings);

            // Connect focuser
            await ExecuteFocuserCommandAsync(f => f.ConnectAsync(), "Connect", swallows: false).ConfigureAwait(false);

            // The try starts after the connect call. If connecting throws, the finally below is
            // never reached and no disconnect is attempted.
            try
            {
                // Save preferences
                var dump = await ExecuteFocuserCommandAsync(f => f.ExportSettingsAsync(), "Connect", swallows: false).ConfigureAwait(false);
                // A null export leaves the previous VariablesDump in place and skips the save. The
                // finally below still disconnects.
                if (dump != null)
                {
                    Settings.VariablesDump = dump;
                    // Only this path writes the exported dump to the stored config. PerformConnect
                    // later reads it back from Settings.VariablesDump.
                    SettingsManager.SaveConfig(Settings, false, services.GetService<EventAggregator>());
                }
            }
            finally
            {
                // Disconnect focuser, also after a failed export
                await ExecuteFocuserCommandAsync(f => f.DisconnectAsync(), "Disconnect", swallows: true).ConfigureAwait(false);
            }
        }

        #endregion

        #region connect

        /// <summary>
        /// Unlike DeviceToConfig, there is no ConfigureAwait(false) here, so each await resumes on
        /// the captured context. The property setters and MessageBox.Show in the catch block rely
        /// on that when the method is called from the UI thread.
        /// </summary>
        public async Task PerformConnect()
        {
            // Plugin lookup, Configure and ConfigureUI run outside the try. A failure there, such
            // as no plugin matching Settings.PluginName, propagates to the caller without setting
            // ConnectionError.
            selected.Plugin?.Dispose();
            selected.Plugin = null;

            var pm = services.GetService<PluginManager>();
            selected.Plugin = pm.Plugins.First(p => p.Name == Settings.PluginName);
            selected.Plugin.Configure(Settings);
            // ConfigureUI runs before UserControls is read, so the plugin's controls are built by
            // the time they are bound.
            selected.Plugin.ConfigureUI();

            // Assigns the plugin's dictionary. RaiseAndSetIfChanged compares dictionaries by
            // reference, so the view is notified only when a different instance arrives.
            UserControls = selected.Plugin.UserControls;

            // Any exception inside this block is turned into an error message,
            // ConnectionState.ConnectionError, IsConnected = false and a message box. It is not
            // rethrown, so the returned Task completes normally.
            try
            {
                Model = selected.Plugin.Model3D;

                // Establish connection
                dataStreamDisposable = BindToFocuserChanges();
                // dataStreamDisposable is assigned before ConnectAsync. If the connect or the
                // import throws, that subscription stays in the field and the catch block does not
                // dispose it.
                await ExecuteFocuserCommandAsync(f => f.ConnectAsync(), "Connect", swallows: false);
                // Restores the variables that DeviceToConfig exported. When no export has been
                // saved yet, VariablesDump is null and the import is skipped.
                if (Settings.VariablesDump != null)
                {
                    await ExecuteFocuserCommandAsync(f => f.ImportSettingsAsync(Settings.VariablesDump), "Connect", swallows: false);
                }

                // The snapshot binding is created only after the connect and the optional import
                // have both completed without throwing.
                snapshotStreamDisposable = BindToSettingSnapshotChanges();

                #region movement logging

                // Create movement log file
                var movementLogFile = "%ProgramData%/ExampleVendor/SteelGo II/logs/client/" + Settings?.ConfigName + "_movements.csv";
                // For example, ConfigName "Main" becomes "<ProgramData
                // folder>/ExampleVendor/SteelGo II/logs/client/Main_movements.csv". A null
                // ConfigName gives the file name "_movements.csv".
                movementLogFile = Environment.ExpandEnvironmentVariables(movementLogFile);
                // Directory.CreateDirectory creates every missing folder on the path and does
                // nothing when the folder already exists, so repeated connects are harmless.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(movementLogFile));

                // Enable movement logging
                movementLoggingSubscription = MovementLogging.SaveToFile(selected.Plugin.Focuser.MovementLogsSequence, movementLogFile);

                #endregion

                #region initial override

                // The override is sent only while the flag is false. The flag is set only after
                // the command returns without throwing, so a failed override is tried again on the
                // next connect. The flag is changed in memory only; this method does not save the
                // config.
                if (!Settings.InitialOverridePerformed)
                {
                    await ExecuteFocuserCommandAsync(f => f.SetLimitAsync(selected.Plugin.DefaultStepLimit),
                        $"Performing initial override to {selected.Plugin.DefaultStepLimit} steps", swallows: false);
                    Settings.InitialOverridePerformed = true;
                }

                #endregion
            }
            catch (Exception e)
            {
                // The exception text goes to the event aggregator before the state is changed. The
                // message box below only points the user to the console.
                services.GetService<EventAggregator>().Publish(new Message($"Connection failed: {e.Message}", MessageLevels.Error));
                ConnectionState = ConnectionState.ConnectionError;
                // ConnectionState and IsConnected are separate fields, so both are set here.
                // Neither one updates the other.
                IsConnected = false;
                MessageBox.Show("Error during connection. Check console for details.\nYou can change port name in Settings > Wizards");
            }
        }

        #endregion

        #endregion

        #region properties

        #region state

        /// <summary>
        /// RaiseAndSetIfChanged stores the value and raises the change notifications only when the
        /// new value differs from the field, compared with EqualityComparer&lt;T&gt;.Default. Every
        /// property in this region follows that pattern.
        /// </summary>
        public bool IsMillimeteters
        {
            get => isMillimeteters;
            set => this.RaiseAndSetIfChanged(ref isMillimeteters, value);
        }

        /// <summary>
        /// A nullable bool, so the binding can hold true, false or null, a third state without a
        /// view chosen.
        /// </summary>
        public bool? IsCompactView
        {
            get => isCompactView;
            set => this.RaiseAndSetIfChanged(ref isCompactView, value);
        }

        /// <summary>
        /// Typed as a Dranetra Length rather than a double, unlike StepSize below. Change detection
        /// uses that type's equality.
        /// </summary>
        public global::Dranetra.Data.Length StepLength
        {
            get => stepLength;
            set => this.RaiseAndSetIfChanged(ref stepLength, value);
        }

        public double StepSize
        {
            get => stepSize;
            set => this.RaiseAndSetIfChanged(ref stepSize, value);
        }

        public double SelectedPosition
        {
            get => selectedPosition;
            set => this.RaiseAndSetIfChanged(ref selectedPosition, value);
        }

        /// <summary>
        /// Position and MotorSteps are held separately, and setting one does not recompute the
        /// other.
        /// </summary>
        public double Position
        {
            get => position;
            set => this.RaiseAndSetIfChanged(ref position, value);
        }

        public int MotorSteps
        {
            get => motorSteps;
            set => this.RaiseAndSetIfChanged(ref motorSteps, value);
        }

        /// <summary>
        /// TargetPosition and TargetMotorSteps mirror the Position/MotorSteps split and are
        /// likewise independent fields.
        /// </summary>
        public double TargetPosition
        {
            get => targetPosition;
            set => this.RaiseAndSetIfChanged(ref targetPosition, value);
        }

        public int TargetMotorSteps
        {
            get => targetMotorSteps;
            set => this.RaiseAndSetIfChanged(ref targetMotorSteps, value);
        }

        public double MinimumPosition
        {
            get => minimumPosition;
            set => this.RaiseAndSetIfChanged(ref minimumPosition, value);
        }

        public double MaximumPosition
        {
            get => maximumPosition;
            set => this.RaiseAndSetIfChanged(ref maximumPosition, value);
        }

        public int MinimumPositionInSteps
        {
            get => minimumPositionInSteps;
            set => this.RaiseAndSetIfChanged(ref minimumPositionInSteps, value);
        }

        public int MaximumPositionInSteps
        {
            get => maximumPositionInSteps;
            set => this.RaiseAndSetIfChanged(ref maximumPositionInSteps, value);
        }

        public double FirstSensorTemperature
        {
            get => firstSensorTemperature;
            set => this.RaiseAndSetIfChanged(ref firstSensorTemperature, value);
        }

        /// <summary>
        /// Each sensor temperature has a matching Has flag. The temperature value keeps whatever it
        /// last held when its flag is false.
        /// </summary>
        public bool HasFirstSensorTemperature
        {
            get => hasFirstSensorTemperature;
            set => this.RaiseAndSetIfChanged(ref hasFirstSensorTemperature, value);
        }

        public double SecondSensorTemperature
        {
            get => secondSensorTemperature;
            set => this.RaiseAndSetIfChanged(ref secondSensorTemperature, value);
        }

        public bool HasSecondSensorTemperature
        {
            get => hasSecondSensorTemperature;
            set => this.RaiseAndSetIfChanged(ref hasSecondSensorTemperature, value);
        }

        public double AverageSensorTemperature
        {
            get => averageSensorTemperature;
            set => this.RaiseAndSetIfChanged(ref averageSensorTemperature, value);
        }

        public bool HasAverageSensorTemperature
        {
            get => hasAverageSensorTemperature;
            set => this.RaiseAndSetIfChanged(ref hasAverageSensorTemperature, value);
        }

        public double MinimumTemperature
        {
            get => minimumTemperature;
            set => this.RaiseAndSetIfChanged(ref minimumTemperature, value);
        }

        public double MaximumTemperature
        {
            get => maximumTemperature;
            set => this.RaiseAndSetIfChanged(ref maximumTemperature, value);
        }

        /// <summary>
        /// IsMoving and IsNotMoving are backed by separate fields, so writers must set both.
        /// Setting one leaves the other unchanged.
        /// </summary>
        public bool IsMoving
        {
            get => isMoving;
            set => this.RaiseAndSetIfChanged(ref isMoving, value);
        }

        public bool IsNotMoving
        {
            get => isNotMoving;
            set => this.RaiseAndSetIfChanged(ref isNotMoving, value);
        }

        public bool MakingStep
        {
            get => makingStep;
            set => this.RaiseAndSetIfChanged(ref makingStep, value);
        }

        /// <summary>
        /// Replacing the Settings object raises a change. Changing its members, as PerformConnect
        /// does with InitialOverridePerformed, raises nothing through this property.
        /// </summary>
        public Settings Settings
        {
            get => settings;
            set => this.RaiseAndSetIfChanged(ref settings, value);
        }

        public Dictionary<string, UserControl> UserControls
        {
            get => userControls;
            set => this.RaiseAndSetIfChanged(ref userControls, value);
        }

        /// <summary>
        /// Set from the plugin's Model3D inside the connect try block. If the plugin throws when it
        /// is read, the catch path runs.
        /// </summary>
        public IFocuser3DModel Model
        {
            get => model;
            set => this.RaiseAndSetIfChanged(ref model, value);
        }

        public ConnectionState ConnectionState
        {
            get => connectionState;
            set => this.RaiseAndSetIfChanged(ref connectionState, value);
        }

        public bool IsConnected
        {
            get => isConnected;
            set => this.RaiseAndSetIfChanged(ref isConnected, value);
        }

        /// <summary>
        /// Set independently of ConnectionState and IsConnected; neither connect method in this
        /// class changes it.
        /// </summary>
        public bool IsInSafeState
        {
            get => isInSafeState;
            set => this.RaiseAndSetIfChanged(ref isInSafeState, value);
        }

        public int MoveCurrent
        {
            get => moveCurrent;
            set => this.RaiseAndSetIfChanged(ref moveCurrent, value);
        }

        public int HoldCurrent
        {
            get => holdCurrent;
            set => this.RaiseAndSetIfChanged(ref holdCurrent, value);
        }

        public int Microstepping
        {
            get => microstepping;
            set => this.RaiseAndSetIfChanged(ref microstepping, value);
        }

        /// <summary>
        /// The User-prefixed properties hold their own fields. Writing one does not change its
        /// plain counterpart; for example, setting UserMoveCurrent leaves MoveCurrent as it was.
        /// </summary>
        public int UserMoveCurrent
        {
            get => userMoveCurrent;
            set => this.RaiseAndSetIfChanged(ref userMoveCurrent, value);
        }

        public int UserHoldCurrent
        {
            get => userHoldCurrent;
            set => this.RaiseAndSetIfChanged(ref userHoldCurrent, value);
        }

        public int UserMicrostepping
        {
            get => userMicrostepping;
            set => this.RaiseAndSetIfChanged(ref userMicrostepping, value);
        }

        public bool PidEnabled
        {
            get => pidEnabled;
            set => this.RaiseAndSetIfChanged(ref pidEnabled, value);
        }

        public bool UserPidEnabled
        {
            get => userPidEnabled;
            set => this.RaiseAndSetIfChanged(ref userPidEnabled, value);
        }

        public bool UpDownKeysFlipped
        {
            get => upDownKeysFlipped;
            set => this.RaiseAndSetIfChanged(ref upDownKeysFlipped, value);
        }

        public bool UserUpDownKeysFlipped
        {
            get => userUpDownKeysFlipped;
            set => this.RaiseAndSetIfChanged(ref userUpDownKeysFlipped, value);
        }

        public TemperatureSource PidSource
        {
            get => pidSource;
            set => this.RaiseAndSetIfChanged(ref pidSource, value);
        }

        public TemperatureSource UserPidSource
        {
            get => userPidSource;
            set => this.RaiseAndSetIfChanged(ref userPidSource, value);
        }

        public double PidTarget
        {
            get => pidTarget;
            set => this.RaiseAndSetIfChanged(ref pidTarget, value);
        }

        public double UserPidTarget
        {
            get => userPidTarget;
            set => this.RaiseAndSetIfChanged(ref userPidTarget, value);
        }

        /// <summary>
        /// The public name Pwm is backed by the field pidPwm, not a field named pwm.
        /// </summary>
        public int Pwm
        {
            get => pidPwm;
            set => this.RaiseAndSetIfChanged(ref pidPwm, value);
        }

        public int UserPwm
        {
            get => userPwm;
            set => this.RaiseAndSetIfChanged(ref userPwm, value);
        }

        public TemperatureSource TemperatureCompensationSource
        {
            get => temperatureCompensationSource;
            set => this.RaiseAndSetIfChanged(ref temperatureCompensationSource, value);
        }

        public TemperatureSource UserTemperatureCompensationSource
        {
            get => userTemperatureCompensationSource;
            set => this.RaiseAndSetIfChanged(ref userTemperatureCompensationSource, value);
        }

        public bool TemperatureCompensationEnabled
        {
            get => temperatureCompensationEnabled;
            set => this.RaiseAndSetIfChanged(ref temperatureCompensationEnabled, value);
        }

        public bool UserTemperatureCompensationEnabled
        {
            get => userTemperatureCompensationEnabled;
            set => this.RaiseAndSetIfChanged(ref userTemperatureCompensationEnabled, value);
        }

        public bool TemperatureCompensationPaused
        {
            get => temperatureCompensationPaused;
            set => this.RaiseAndSetIfChanged(ref temperatureCompensationPaused, value);
        }

        public bool UserTemperatureCompensationPaused
        {
            get => userTemperatureCompensationPaused;
            set => this.RaiseAndSetIfChanged(ref userTemperatureCompensationPaused, value);
        }

        public TimeSpan TemperatureCompensationPeriod
        {
            get => temperatureCompensationPeriod;
            set => this.RaiseAndSetIfChanged(ref temperatureCompensationPeriod, value);
        }

        public TimeSpan UserTemperatureCompensationPeriod
        {
            get => userTemperatureCompensationPeriod;
            set => this.RaiseAndSetIfChanged(ref userTemperatureCompensationPeriod, value);
        }

        public double TemperatureCompensationFactor
        {
            get => temperatureCompensationFactor;
            set => this.RaiseAndSetIfChanged(ref temperatureCompensationFactor, value);
        }

        public double UserTemperatureCompensationFactor
        {
            get => userTemperatureCompensationFactor;
            set => this.RaiseAndSetIfChanged(ref userTemperatureCompensationFactor, value);
        }

        /// <summary>
        /// TemperatureCompensationDelta is a Dranetra Temperature, while
        /// UserTemperatureCompensationDelta is a plain double. Moving a value between them needs a
        /// conversion.
        /// </summary>
        public global::Dranetra.Data.Temperature TemperatureCompensationDelta
        {
            get => temperatureCompensationDelta;
            set => this.RaiseAndSetIfChanged(ref temperatureCompensationDelta, value);
        }

        public double UserTemperatureCompensationDelta
        {
            get => userTemperatureCompensationDelta;
            set => this.RaiseAndSetIfChanged(ref userTemperatureCompensationDelta, value);
        }

        /// <summary>
        /// IlluminationLevel is its own type, while UserIlluminationLevel is an int, so the two
        /// sides are not directly assignable.
        /// </summary>
        public IlluminationLevel IlluminationLevel
        {
            get => illuminationLevel;
            set => this.RaiseAndSetIfChanged(ref illuminationLevel, value);
        }

        public int UserIlluminationLevel
        {
            get => userIlluminationLevel;
            set => this.RaiseAndSetIfChanged(ref userIlluminationLevel, value);
        }

        public bool UseEndstop
        {
            get => useEndstop;
            set => this.RaiseAndSetIfChanged(ref useEndstop, value);
        }

        public bool UserUseEndstop
        {
            get => userUseEndstop;
            set => this.RaiseAndSetIfChanged(ref userUseEndstop, value);
        }

        /// <summary>
        /// SingleSteps and JogSteps are stored as integer step counts, like their User
        /// counterparts.
        /// </summary>
        public int SingleSteps
        {
            get => singleSteps;
            set => this.RaiseAndSetIfChanged(ref singleSteps, value);
        }

        public int UserSingleSteps
        {
            get => userSingleSteps;
            set => this.RaiseAndSetIfChanged(ref userSingleSteps, value);
        }

        public int JogSteps
        {
            get => jogSteps;
            set => this.RaiseAndSetIfChanged(ref jogSteps, value);
        }

        public int UserJogSteps
        {
            get => userJogSteps;
            set => this.RaiseAndSetIfChanged(ref userJogSteps, value);
        }

        public int Focus
        {
            get => focus;
            set => this.RaiseAndSetIfChanged(ref focus, value);
        }

        public int UserFocus
        {
            get => userFocus;
            set => this.RaiseAndSetIfChanged(ref userFocus, value);
        }

        public bool AutoDewEnabled
        {
            get => autoDewEnabled;
            set => this.RaiseAndSetIfChanged(ref autoDewEnabled, value);
        }

        public bool UserAutoDewEnabled
        {
            get => userAutoDewEnabled;
            set => this.RaiseAndSetIfChanged(ref userAutoDewEnabled, value);
        }

        public double PidDewOffset
        {
            get => pidDewOffset;
            set => this.RaiseAndSetIfChanged(ref pidDewOffset, value);
        }

        public double UserPidDewOffset
        {
            get => userPidDewOffset;
            set => this.RaiseAndSetIfChanged(ref userPidDewOffset, value);
        }

        /// <summary>
        /// AmbientSensor uses TemperatureSensor, a different type from the TemperatureSource used
        /// by PidSource and the compensation source.
        /// </summary>
        public TemperatureSensor AmbientSensor
        {
            get => ambientSensor;
            set => this.RaiseAndSetIfChanged(ref ambientSensor, value);
        }

        public TemperatureSensor UserAmbientSensor
        {
            get => userAmbientSensor;
            set => this.RaiseAndSetIfChanged(ref userAmbientSensor, value);
        }
        #endregion

        #region commands

        /// <summary>
        /// Each command takes and returns System.Reactive.Unit, so none receives a parameter. The
        /// private setters mean the instances can only be assigned from inside this class.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Connect { get; private set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Disconnect { get; private set; }

        /// <summary>
        /// Calibrate, MoveTo and Stop share the same parameterless shape as the connect pair, and
        /// hold no state of their own here.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Calibrate { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> MoveTo { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Stop { get; private set; }

        /// <summary>
        /// ChangeHoldCurrent, ChangeMoveCurrent and ChangeMicrostepping pair with the
        /// HoldCurrent/UserHoldCurrent, MoveCurrent/UserMoveCurrent and
        /// Microstepping/UserMicrostepping properties above. Being parameterless, they must take
        /// any value from this view model's own properties.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ChangeHoldCurrent { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ChangeMoveCurrent { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ChangeMicrostepping { get; private set; }

        /// <summary>
        /// Import and Export are bindable commands, separate from the ImportSettingsAsync and
        /// ExportSettingsAsync calls that the two connect methods make directly.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Import { get; private set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Export { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> TogglePid { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ChangePidTarget { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ChangePidSource { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ChangePwm { get; private set; }

        /// <summary>
        /// Temperature compensation can be driven by a toggle or by explicit enable and disable
        /// commands. Views may bind either form.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ToggleTemperatureCompensationEnabled { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> EnableTemperatureCompensation { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DisableTemperatureCompensation { get; private set; }

        /// <summary>
        /// The pause state has the same three forms, a toggle plus explicit pause and unpause,
        /// matching the TemperatureCompensationPaused pair.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ToggleTemperatureCompensationPaused { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> PauseTemperatureCompensation { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> UnpauseTemperatureCompensation { get; private set; }

        /// <summary>
        /// The auto-dew commands pair with AutoDewEnabled, PidDewOffset and AmbientSensor and their
        /// User counterparts above.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ToggleAutoDewEnabled { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ChangePidDewOffset { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ChangeAmbientSensor { get; private set; }

        /// <summary>
        /// This is the last command. Like the others, it is null until the class assigns it, so
        /// bindings made before that see no command.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ChangeTemperatureCompensationSource { get; private set; }

        #endregion

        #endregion
    }
}
