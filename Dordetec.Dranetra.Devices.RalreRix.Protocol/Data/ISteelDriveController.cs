using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dranetra.Data;
using Dranetra.Devices;

namespace Dordetec.Dranetra.Devices.RalreRix.Data
{
    /// <summary>
    /// The focuser controller, either driving the device itself or as a client of the process that
    /// does. The sequences and variables are declared here directly, because the host finds them by
    /// reflection on this interface.
    /// </summary>
    public interface ISteelDriveController : IDisposable, IComponent, IObservableComponent, IObservableConnectable
    {
        TimeSpan HeartbeatPeriod { get; }

        Task ActivateSafeStateAsync();

        Task ResetSafeStateAsync();

        /// <summary>
        /// Each move, adjust, set and limit call has a form in motor steps (int) and a form taking
        /// a Length.
        /// </summary>
        Task MoveToAsync(int steps);

        Task MoveToAsync(Length position);

        Task StopAsync();

        Task ZeroAsync();

        Task ResetAsync();

        Task AdjustPositionAsync(Length delta);

        Task AdjustPositionAsync(int delta);

        Task SetPositionAsync(Length position);

        Task SetPositionAsync(int steps);

        Task SetStepLengthAsync(Length stepLength);

        Task SetLimitAsync(int steps);

        Task SetLimitAsync(Length position);

        /// <summary>
        /// Settings travel as name/value text pairs; the export result has the same shape
        /// ImportSettingsAsync takes. ImportTimeout and ExportTimeout bound these calls.
        /// </summary>
        Task<IReadOnlyDictionary<string, string>> ExportSettingsAsync();

        Task ImportSettingsAsync(IReadOnlyDictionary<string, string> settings);

        IObservable<MovementLog> MovementLogsSequence { get; }

        IObservable<int> MotorStepsSequence { get; }

        IObservable<int> TargetMotorStepsSequence { get; }

        IObservable<int> LimitStepsSequence { get; }

        IObservable<Length> PositionSequence { get; }

        IObservable<Length> TargetPositionSequence { get; }

        IObservable<Length> StepLengthSequence { get; }

        IObservable<Length> LimitPositionSequence { get; }

        IObservable<bool> MovingSequence { get; }

        /// <summary>
        /// Null means the sensor is missing, the same rule Summary uses.
        /// </summary>
        IObservable<Temperature?> FirstTemperatureSensorSequence { get; }

        IObservable<Temperature?> SecondTemperatureSensorSequence { get; }

        IObservable<Temperature?> AverageTemperatureSequence { get; }

        /// <summary>
        /// Renaming a member here changes what the host finds by reflection.
        /// </summary>
        IFocuserVariable<IlluminationLevel> IlluminationLevel { get; }

        IFocuserVariable<TemperatureSource> TemperatureCompensationSource { get; }

        IFocuserVariable<bool> TemperatureCompensationEnabled { get; }

        IFocuserVariable<bool> TemperatureCompensationPaused { get; }

        IFocuserVariable<TimeSpan> TemperatureCompensationPeriod { get; }

        IFocuserVariable<double> TemperatureCompensationFactor { get; }

        IFocuserVariable<Temperature> TemperatureCompensationDelta { get; }

        IFocuserVariable<string> Name { get; }

        IFocuserVariable<bool> UseEndstop { get; }

        IFocuserVariable<Temperature> FirstSensorOffset { get; }

        IFocuserVariable<Temperature> SecondSensorOffset { get; }

        IFocuserVariable<TemperatureSource> PidSource { get; }

        IFocuserVariable<bool> PidEnabled { get; }

        IFocuserVariable<Temperature> PidTarget { get; }

        IFocuserVariable<PwmLevel> Pwm { get; }

        IFocuserVariable<PotentiometerSetting> MoveCurrent { get; }

        IFocuserVariable<PotentiometerSetting> HoldCurrent { get; }

        IFocuserVariable<PotentiometerSetting> Rcx { get; }

        IFocuserVariable<Microstepping> Microstepping { get; }

        IFocuserVariable<int> JogSteps { get; }

        IFocuserVariable<int> SingleSteps { get; }

        IFocuserVariable<int> Focus { get; }

        IFocuserVariable<bool> UpDownKeysFlipped { get; }

        IFocuserVariable<TemperatureSensor> AmbientSensor { get; }

        IFocuserVariable<bool> AutoDewEnabled { get; }

        IFocuserVariable<Temperature> PidDewOffset { get; }
    }
}
