using ASCOM.DeviceInterface;
using ASCOM.Utilities;
using Dranetra.Data;
using Dranetra.Devices;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Client;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data;
using Dordetec.ControlPatterns.Primitives;
using Dordetec.Logging;
using Dordetec.Logging.Configuration;
using Dordetec.Logging.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ASCOM.SteelDriveII
{
    /// <summary>
    /// Base of the SteelDrive II ASCOM focuser drivers. The device is reached through a ZeroMQ
    /// client whose host id is built from ComPort, so a port change only takes effect at the next
    /// connect.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(false)]
    public abstract class BaseFocuser : IFocuserV3
    {
        private readonly string driverId;

        private readonly string driverDescription;

        internal string ComPort { get; set; }

        internal string ComPortProfileName = "COM Port";
        internal string ComPortDefault = "COM1";

        private readonly ILogger logger;

        private ZeroMQObject zeroMQObject;

        private ZeroMQFocuserClient focuser;

        /// <summary>
        /// Built when the driver is constructed. Names match ignoring case, so two names that
        /// differ only in case make ToDictionary throw and the driver cannot be created.
        /// </summary>
        private readonly IReadOnlyDictionary<string, FocuserAction> actions =
            CreateActions().SelectMany(a => a).ToDictionary(a => a.Name, StringComparer.InvariantCultureIgnoreCase);

        public BaseFocuser(string driverId, string driverDescription)
        {
            this.driverId = driverId;
            this.driverDescription = driverDescription;

            // CodeBase is a file URI; LocalPath turns it into the directory of this driver
            // assembly, from which the dependencies below are loaded.
            string currentDir = System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath);

            // Loaded up front from the driver's own directory. A failed load is swallowed, so it
            // shows only if the assembly cannot be resolved some other way later.
            LoadAssembly(currentDir, "Newtonsoft.Json.dll");
            LoadAssembly(currentDir, "NetMQ.dll");
            LoadAssembly(currentDir, "RabbitMQ.Client.dll");

            // The driver id is part of the path, so each driver writes its own log file. This is
            // set before the logger below is created.
            LoggingConfigLoader.Config.FileSink.FileName = "%ProgramData%/ExampleVendor/SteelGo II/logs/ascom/" + driverId + ".txt";
            logger = new Logger("ASCOM.SteelDrive.Focuser");
            logger.Verbose("Starting ctor");

            // A profile that cannot be read fails construction; the error is logged first and then
            // rethrown.
            try
            {
                ReadProfile();
            }
            catch (Exception e)
            {
                logger.Error("Profile reading failed: " + e.GetFlatFullInfo("\n"));
                throw;
            }
        }

        #region IFocuserV3 Implementation

        /// <summary>
        /// The dialog opens even while connected. A newly chosen port is written to the profile at
        /// once, but only the next connect uses it to build the host id.
        /// </summary>
        public void SetupDialog()
        {
            if (IsConnected)
            {
                MessageBox.Show("Already connected, just press OK");
            }

            using (SetupDialogForm F = new SetupDialogForm(ComPort))
            {
                if (F.ShowDialog() == DialogResult.OK)
                {
                    ComPort = F.SelectedPort;
                    WriteProfile();
                }
            }
        }

        /// <summary>
        /// The client is disconnected and disposed before the ZeroMQ object it was built on. Each
        /// step is skipped when no connect ever happened.
        /// </summary>
        public void Dispose()
        {
            focuser?.DisconnectAsync().GetAwaiter().GetResult();
            focuser?.Dispose();
            zeroMQObject?.Dispose();
        }

        #endregion

        #region ICommonDevice Implementation

        public bool Connected
        {
            get => IsConnected;
            // Setting true always builds a fresh stack, even when already connected. Setting false
            // only disconnects; the stack stays until the next connect or Dispose.
            set
            {
                if (value)
                {
                    // Both sections are read on every connect, so configuration edits apply at the
                    // next connect.
                    var interprocessConfig = ConfigLoader.LoadFromDefaultConfig<InterProcessConfig>("interProcessConfig");
                    var steelDriveControllerConfig = ConfigLoader.LoadFromDefaultConfig<SteelDriveControllerConfig>("steelDriveControllerConfig");

                    logger.Info($"Creating stack on {ComPort}");
                    // The stack of an earlier connect is released before it is replaced.
                    focuser?.Dispose();
                    zeroMQObject?.Dispose();
                    // The host id is "HOST_" plus the port, e.g. "HOST_COM3", the same form
                    // IdConventions.GetHostIdFromPort builds.
                    zeroMQObject = new ZeroMQObject($"HOST_{ComPort}", new Logger("ZeroMQObject"), interprocessConfig);
                    focuser = new ZeroMQFocuserClient(zeroMQObject, steelDriveControllerConfig, interprocessConfig, new Logger("ZeroMQFocuserClient"));
                    logger.Info($"Connecting");
                    // Blocks the caller until the client has connected; a failure propagates to
                    // the ASCOM client.
                    focuser.ConnectAsync().GetAwaiter().GetResult();
                    logger.Info($"Connected");
                } else
                {
                    logger.Info($"Disconnecting");
                    focuser?.DisconnectAsync().GetAwaiter().GetResult();
                    logger.Info($"Disconnected");
                }
            }
        }

        public string Description => driverDescription;

        public string DriverInfo => "0.2.0";

        public string DriverVersion => "0.2.0";

        /// <summary>
        /// Reports 3, matching the IFocuserV3 interface this class implements.
        /// </summary>
        public short InterfaceVersion => Convert.ToInt16("3");

        public string Name => "SteelDrive II";

        #endregion

        #region IFocuser Implementation

        public bool Absolute => true;

        public void Halt()
        {
            focuser.StopAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// These getters block until the client's subject yields a value. Without a client they
        /// return false, 0 or 0.0 instead of throwing.
        /// </summary>
        public bool IsMoving => focuser?.MovingSubject.FirstAsync().Wait() ?? false;

        public bool Link
        {
            get => Connected;
            set => Connected = value;
        }

        /// <summary>
        /// A single move may span the whole range, so the largest increment equals MaxStep.
        /// </summary>
        public int MaxIncrement => MaxStep;

        public int MaxStep => focuser?.LimitStepsSubject.FirstAsync().Wait() ?? 0;

        public void Move(int position)
        {
            focuser.MoveToAsync(position).GetAwaiter().GetResult();
        }

        public int Position => focuser?.MotorStepsSubject.FirstAsync().Wait() ?? 0;

        /// <summary>
        /// ASCOM reports step size in microns, hence Length.Microns.
        /// </summary>
        public double StepSize => focuser?.StepLengthSubject.FirstAsync().Wait().Microns ?? 0d;

        public bool TempComp
        {
            // The getter reads the variable's last known value; the setter blocks until SetAsync
            // completes.
            get => focuser?.TemperatureCompensationEnabled.Value ?? false;
            set => focuser?.TemperatureCompensationEnabled.SetAsync(value).GetAwaiter().GetResult();
        }

        public bool TempCompAvailable => true;

        /// <summary>
        /// A missing sensor gives a null temperature, which is reported as 0.
        /// </summary>
        public double Temperature => focuser?.AverageTemperatureSubject.FirstAsync().Wait()?.CelsiusDegrees ?? 0d;
        #endregion

        #region private methods

        private void LoadAssembly(string dir, string assemblyName)
        {
            try
            {
                System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(dir, assemblyName));
            }
            catch (Exception e)
            {
                // The constructor loads the assemblies before the logger exists, so such a
                // failure is not logged there.
                logger?.Warning($"Could not manually load assembly {assemblyName}. {e.Message}");
            }
        }

        private bool IsConnected
        {
            get => focuser?.ConnectionState.IsConnected() ?? false;
        }

        /// <summary>
        /// Stored under device type "Focuser" and keyed by driver id. An unset value reads as
        /// ComPortDefault, "COM1".
        /// </summary>
        internal void ReadProfile()
        {
            using (Profile driverProfile = new Profile())
            {
                driverProfile.DeviceType = "Focuser";
                ComPort = driverProfile.GetValue(driverId, ComPortProfileName, string.Empty, ComPortDefault);
            }
        }

        internal void WriteProfile()
        {
            using (Profile driverProfile = new Profile())
            {
                driverProfile.DeviceType = "Focuser";
                driverProfile.WriteValue(driverId, ComPortProfileName, ComPort);
            }
        }

        #endregion

        #region IFocuserV3 implementation

        /// <summary>
        /// Builds a new list on every call, holding the names registered in actions.
        /// </summary>
        public ArrayList SupportedActions => new ArrayList(actions.Keys.ToList());

        /// <summary>
        /// The name is looked up ignoring case, and an unknown name throws
        /// ActionNotImplementedException. actionParameters is passed on unchanged.
        /// </summary>
        public string Action(string actionName, string actionParameters)
        {
            if (!actions.TryGetValue(actionName, out FocuserAction action))
            {
                throw new ActionNotImplementedException(actionName);
            }

            return action.Executor(focuser, actionParameters);
        }

        /// <summary>
        /// Raw command strings are not supported; all three Command methods always throw.
        /// </summary>
        public void CommandBlind(string command, bool raw)
        {
            throw new MethodNotImplementedException("CommandBlind");
        }

        public bool CommandBool(string command, bool raw)
        {
            throw new MethodNotImplementedException("CommandBool");
        }

        public string CommandString(string command, bool raw)
        {
            throw new MethodNotImplementedException("CommandString");
        }

        #endregion

        #region Actions

        /// <summary>
        /// Each Create call yields a group of actions for one controller variable, using its
        /// formatter and parser; the groups are flattened into actions. A pair must read back what
        /// it writes, e.g. FormatDouble gives "1.23" and ParseDouble reads it.
        /// </summary>
        private static IEnumerable<IEnumerable<FocuserAction>> CreateActions()
        {
            yield return FocuserAction.Create(
                c => c.IlluminationLevel, FormatIlluminationLevel, ParseIlluminationLevel);
            yield return FocuserAction.Create(
                c => c.TemperatureCompensationSource, FormatTemperatureSource, ParseTemperatureSource);
            yield return FocuserAction.Create(
                c => c.TemperatureCompensationEnabled, FormatBool, ParseBool);
            yield return FocuserAction.Create(
                c => c.TemperatureCompensationPaused, FormatBool, ParseBool);
            yield return FocuserAction.Create(
                c => c.TemperatureCompensationPeriod, FormatTimeSpan, ParseTimeSpan);
            yield return FocuserAction.Create(
                c => c.TemperatureCompensationFactor, FormatDouble, ParseDouble);
            yield return FocuserAction.Create(
                c => c.TemperatureCompensationDelta, FormatTemperature, ParseTemperature);
            // The name is already text, so both directions pass it through unchanged.
            yield return FocuserAction.Create(
                c => c.Name, s => s, s => s);
            yield return FocuserAction.Create(
                c => c.UseEndstop, FormatBool, ParseBool);
            yield return FocuserAction.Create(
                c => c.FirstSensorOffset, FormatTemperature, ParseTemperature);
            yield return FocuserAction.Create(
                c => c.SecondSensorOffset, FormatTemperature, ParseTemperature);
            yield return FocuserAction.Create(
                c => c.PidSource, FormatTemperatureSource, ParseTemperatureSource);
            yield return FocuserAction.Create(
                c => c.PidEnabled, FormatBool, ParseBool);
            yield return FocuserAction.Create(
                c => c.PidTarget, FormatTemperature, ParseTemperature);
            yield return FocuserAction.Create(
                c => c.Pwm, FormatPwmLevel, ParsePwmLevel);
            yield return FocuserAction.Create(
                c => c.MoveCurrent, FormatPotentiometerSetting, ParsePotentiometerSetting);
            yield return FocuserAction.Create(
                c => c.HoldCurrent, FormatPotentiometerSetting, ParsePotentiometerSetting);
            yield return FocuserAction.Create(
                c => c.Rcx, FormatPotentiometerSetting, ParsePotentiometerSetting);
            yield return FocuserAction.Create(
                c => c.Microstepping, FormatMicrostepping, ParseMicrostepping);
            yield return FocuserAction.Create(
                c => c.JogSteps, FormatInt, ParseInt);
            yield return FocuserAction.Create(
                c => c.SingleSteps, FormatInt, ParseInt);
            yield return FocuserAction.Create(
                c => c.Focus, FormatInt, ParseInt);
            yield return FocuserAction.Create(
                c => c.UpDownKeysFlipped, FormatBool, ParseBool);
            yield return FocuserAction.Create(
                c => c.AmbientSensor, FormatTemperatureSensor, ParseTemperatureSensor);
            yield return FocuserAction.Create(
                c => c.AutoDewEnabled, FormatBool, ParseBool);
            yield return FocuserAction.Create(
                c => c.PidDewOffset, FormatTemperature, ParseTemperature);
        }

        #endregion

        #region ASCOM Registration

        /// <summary>
        /// Registers or removes driverId under the Focuser device type of the ASCOM profile.
        /// </summary>
        protected static void RegUnregASCOM(bool bRegister, string driverId, string driverDescription)
        {
            using (Profile p = new Profile())
            {
                p.DeviceType = "Focuser";
                if (bRegister)
                {
                    p.Register(driverId, driverDescription);
                }
                else
                {
                    p.Unregister(driverId);
                }
            }
        }

        #endregion

        #region Format and Parse

        /// <summary>
        /// Float style with the invariant culture: "1.5", "-0.25" and "1e-3" parse; "1,5" and
        /// thousands separators throw FormatException.
        /// </summary>
        private static double ParseDouble(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Two decimals in the invariant culture: 1.234 gives "1.23", so a value round-tripped
        /// through an action loses anything past the second decimal.
        /// </summary>
        private static string FormatDouble(double value) => value.ToString("F2", CultureInfo.InvariantCulture);

        /// <summary>
        /// Only digits, with an optional sign and surrounding whitespace, are accepted; "1.0"
        /// throws FormatException.
        /// </summary>
        private static int ParseInt(string text)
        {
            return int.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string FormatInt(int value) => value.ToString(CultureInfo.InvariantCulture);

        private static string FormatIlluminationLevel(IlluminationLevel level) => level.Percent.ToString(CultureInfo.InvariantCulture);

        private static IlluminationLevel ParseIlluminationLevel(string text)
        {
            return new IlluminationLevel(ParseInt(text));
        }

        /// <summary>
        /// Accepts "true" or "false" in any case; FormatBool writes "True" or "False".
        /// </summary>
        private static bool ParseBool(string text) => bool.Parse(text);

        private static string FormatBool(bool value) => value.ToString(CultureInfo.InvariantCulture);

        private static string FormatTemperature(Dranetra.Data.Temperature temperature) => FormatDouble(temperature.CelsiusDegrees);

        private static Dranetra.Data.Temperature ParseTemperature(string text) => Dranetra.Data.Temperature.FromCelsiusDegrees(ParseDouble(text));

        /// <summary>
        /// Names match case-sensitively. A numeric string such as "1" is accepted too, even a
        /// number that no member has.
        /// </summary>
        private static T ParseEnum<T>(string text) => (T)Enum.Parse(typeof(T), text);

        private static TemperatureSource ParseTemperatureSource(string text) => ParseEnum<TemperatureSource>(text);

        private static string FormatTemperatureSource(TemperatureSource value) => value.ToString();

        private static TemperatureSensor ParseTemperatureSensor(string text) => ParseEnum<TemperatureSensor>(text);

        private static string FormatTemperatureSensor(TemperatureSensor sensor) => sensor.ToString();

        /// <summary>
        /// Uses the constant format, e.g. 30 s gives "00:00:30", which ParseTimeSpan reads back.
        /// </summary>
        private static string FormatTimeSpan(TimeSpan timeSpan) => timeSpan.ToString();

        private static TimeSpan ParseTimeSpan(string text) => TimeSpan.Parse(text, CultureInfo.InvariantCulture);

        private static string FormatPwmLevel(PwmLevel value) => value.Percent.ToString(CultureInfo.InvariantCulture);

        private static PwmLevel ParsePwmLevel(string text) => new PwmLevel(ParseInt(text));

        private static PotentiometerSetting ParsePotentiometerSetting(string text) => new PotentiometerSetting(ParseInt(text));

        private static string FormatPotentiometerSetting(PotentiometerSetting value) => value.Value.ToString(CultureInfo.InvariantCulture);

        private static Microstepping ParseMicrostepping(string text) => new Microstepping(ParseInt(text));

        private static string FormatMicrostepping(Microstepping microstepping) => microstepping.Value.ToString(CultureInfo.InvariantCulture);

        #endregion
    }
}
