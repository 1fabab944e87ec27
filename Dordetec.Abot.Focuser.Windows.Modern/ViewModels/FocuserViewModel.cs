/*
 * State fields for a ReactiveUI focuser view model that also implements IDisposable. They cover
 * position and step limits, three sensor temperatures (each with a has-flag), motion and
 * connection status, and motor, PID, temperature compensation, illumination, endstop, jog and key
 * settings. Many settings appear twice, once with a user prefix and once without. The class is
 * partial, so these fields are shared by every part of it.
 */
using Dranetra.Data;
using Dranetra.Devices;
using PluginContracts;
using ReactiveUI;
using Dordetec.Abot.Focuser.Windows.Modern.Windows;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    public partial class FocuserViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Being readonly, this can only be assigned at its declaration or in a constructor. The
        /// two CompositeDisposable fields below are not readonly, so they can be replaced with new
        /// instances later.
        /// </summary>
        private readonly CompositeDisposable commandDisposable;
        private CompositeDisposable settingsStreamDisposable;
        private CompositeDisposable dataStreamDisposable;

        private IFocuser3DModel model;

        /// <summary>
        /// Positions are held as doubles, while the InSteps limits and the motor step counts below
        /// are ints. Position and step values are therefore kept in separate fields of different
        /// types.
        /// </summary>
        private double position;
        private double targetPosition;
        private double minimumPosition;
        private double maximumPosition;

        private int minimumPositionInSteps;
        private int maximumPositionInSteps;

        private double firstSensorTemperature;
        private bool hasFirstSensorTemperature;

        private double secondSensorTemperature;
        private bool hasSecondSensorTemperature;

        private double averageSensorTemperature;
        private bool hasAverageSensorTemperature;

        private double minimumTemperature;
        private double maximumTemperature;

        private bool isMoving;
        private bool makingStep;
        private ConnectionState connectionState;
        private bool isConnected;
        /// <summary>
        /// Nullable, so besides true and false it has a third state, null.
        /// </summary>
        private bool? isCompactView;

        private double stepSize;

        private double selectedPosition;

        private bool isMillimeteters;

        private int motorSteps;
        private int targetMotorSteps;

        private Length stepLength;

        private bool isNotMoving;
        private bool isInSafeState;

        private Settings settings;

        private int moveCurrent;
        private int holdCurrent;
        private int microstepping;

        /// <summary>
        /// Each user-prefixed field pairs with a field of the same name without the prefix, so a
        /// maintainer changing one setting should look at both.
        /// </summary>
        private int userMoveCurrent;
        private int userHoldCurrent;
        private int userMicrostepping;

        private bool pidEnabled;
        private bool userPidEnabled;

        private TemperatureSource userPidSource;
        private TemperatureSource pidSource;

        private double pidTarget;
        private double userPidTarget;

        private int pidPwm;
        private int userPwm;

        private double userTemperatureCompensationDelta;
        /// <summary>
        /// This pair differs in type: the user value is a double and this one is a Temperature. The
        /// illumination pair below differs the same way, as int and IlluminationLevel.
        /// </summary>
        private Temperature temperatureCompensationDelta;
        private double userTemperatureCompensationFactor;
        private double temperatureCompensationFactor;

        private TimeSpan userTemperatureCompensationPeriod;
        private TimeSpan temperatureCompensationPeriod;

        private bool userTemperatureCompensationPaused;
        private bool temperatureCompensationPaused;

        private bool userTemperatureCompensationEnabled;
        private bool temperatureCompensationEnabled;

        private TemperatureSource userTemperatureCompensationSource;
        private TemperatureSource temperatureCompensationSource;

        private IlluminationLevel illuminationLevel;

        private int userIlluminationLevel;

        private bool useEndstop;
        private bool userUseEndstop;

        private int singleSteps;
        private int userSingleSteps;

        private int jogSteps;
        private int userJogSteps;

        private int focus;
        private int userFocus;

        private bool upDownKeysFlipped;
        private bool userUpDownKeysFlipped;

        private TemperatureSensor ambientSensor;
        private TemperatureSensor userAmbientSensor;

        private double userPidDewOffset;
        private double pidDewOffset;

        private bool userAutoDewEnabled;
        private bool autoDewEnabled;

        /// <summary>
        /// Typed as plain IDisposable rather than CompositeDisposable, so each of these holds a
        /// single disposable object.
        /// </summary>
        private IDisposable snapshotStreamDisposable;
        private IDisposable movementLoggingSubscription;

        private BookmarksWindow bookmarksWindow;

        private readonly SelectedPlugin selected;
        private readonly IServiceProvider services;
    }
}
