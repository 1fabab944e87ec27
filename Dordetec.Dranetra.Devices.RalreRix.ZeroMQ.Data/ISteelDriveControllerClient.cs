/*
 * Extends ISteelDriveController with one stream per measured quantity and one client-updatable
 * variable per setting. Each ISubject property is a Reactive Extensions subject, so the same
 * object accepts values through OnNext and passes them to its subscribers. Each
 * IClientFocuserVariable property offers UpdateOnClient for writing a typed value into that
 * variable.
 */
using System;
using System.Reactive.Subjects;
using Dranetra.Data;
using Dranetra.Devices;
using Dordetec.Dranetra.Devices.RalreRix.Data;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    public interface ISteelDriveControllerClient : ISteelDriveController
    {
        /// <summary>
        /// Motor, target and limit positions each appear twice, once as an int step count and once
        /// as a Length.
        /// </summary>
        ISubject<int> MotorStepsSubject { get; }
        ISubject<int> TargetMotorStepsSubject { get; }
        ISubject<Length> PositionSubject { get; }
        ISubject<Length> TargetPositionSubject { get; }
        ISubject<Length> StepLengthSubject { get; }
        ISubject<bool> MovingSubject { get; }
        ISubject<int> LimitStepsSubject { get; }
        ISubject<Length> LimitPositionSubject { get; }
        /// <summary>
        /// The three temperature streams carry Temperature?, so a subscriber can receive null in
        /// place of a reading.
        /// </summary>
        ISubject<Temperature?> FirstTemperatureSensorSubject { get; }
        ISubject<Temperature?> SecondTemperatureSensorSubject { get; }
        ISubject<Temperature?> AverageTemperatureSubject { get; }
        ISubject<string> Notifications { get; }
        ISubject<DateTimeOffset> Heartbeats { get; }
        ISubject<bool> IsInSafeStateSequence { get; }
        ISubject<ConnectionState> ConnectionStateSequence { get; }
        /// <summary>
        /// Settings are IClientFocuserVariable&lt;T&gt; instead of subjects, with T ranging from
        /// bool, int, double, string and TimeSpan to device types such as Temperature and
        /// Microstepping.
        /// </summary>
        IClientFocuserVariable<IlluminationLevel> IlluminationLevel { get; }
        IClientFocuserVariable<TemperatureSource> TemperatureCompensationSource { get; }
        IClientFocuserVariable<bool> TemperatureCompensationEnabled { get; }
        IClientFocuserVariable<bool> TemperatureCompensationPaused { get; }
        IClientFocuserVariable<TimeSpan> TemperatureCompensationPeriod { get; }
        IClientFocuserVariable<double> TemperatureCompensationFactor { get; }
        IClientFocuserVariable<Temperature> TemperatureCompensationDelta { get; }
        IClientFocuserVariable<string> Name { get; }
        IClientFocuserVariable<bool> UseEndstop { get; }
        IClientFocuserVariable<Temperature> FirstSensorOffset { get; }
        IClientFocuserVariable<Temperature> SecondSensorOffset { get; }
        IClientFocuserVariable<TemperatureSource> PidSource { get; }
        IClientFocuserVariable<bool> PidEnabled { get; }
        IClientFocuserVariable<Temperature> PidTarget { get; }
        IClientFocuserVariable<PwmLevel> Pwm { get; }
        IClientFocuserVariable<PotentiometerSetting> MoveCurrent { get; }
        IClientFocuserVariable<PotentiometerSetting> HoldCurrent { get; }
        IClientFocuserVariable<PotentiometerSetting> Rcx { get; }
        IClientFocuserVariable<Microstepping> Microstepping { get; }
        IClientFocuserVariable<int> JogSteps { get; }
        IClientFocuserVariable<int> SingleSteps { get; }
        IClientFocuserVariable<int> Focus { get; }
        IClientFocuserVariable<bool> UpDownKeysFlipped { get; }
        IClientFocuserVariable<TemperatureSensor> AmbientSensor { get; }
        IClientFocuserVariable<bool> AutoDewEnabled { get; }
        IClientFocuserVariable<Temperature> PidDewOffset { get; }
    }
}
