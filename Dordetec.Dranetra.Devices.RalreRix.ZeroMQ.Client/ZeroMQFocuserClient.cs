/*
 * Mirrors a remote focuser controller on the client side through a ZeroMQObject: incoming data
 * samples are routed by their SampleName to reactive subjects or to client focuser variables, and
 * each outgoing operation is sent as a command whose reply is awaited within a timeout taken from
 * the controller or inter-process config. The constructor starts listening for samples at once, so
 * state can change before ConnectAsync is called. ConnectAsync calls BootUpServer and then
 * registers. Dispose unregisters and only then releases the sample subscription. The same subjects
 * and variables are exposed twice: as public ISubject or IClientFocuserVariable members, and
 * through explicit interface members as IObservable or IFocuserVariable.
 */
namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Client
{
    using System;
    using System.Collections.Generic;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading.Tasks;

    using global::Dranetra.Data;
    using global::Dranetra.Devices;

    using RalreRix.Data;

    using Data;

    using Logging.Interfaces;

    using Data.Commands;

    /// <summary>
    /// Many interface members are implemented explicitly further down. They return the same subject
    /// and variable instances under the interface's ...Sequence names, so consumers of
    /// ISteelDriveController see the same values as callers using the public members.
    /// </summary>
    public class ZeroMQFocuserClient : ISteelDriveControllerClient
    {
        /// <summary>
        /// Holds the single DataSamples subscription made in the constructor. Dispose releases it
        /// after the unregister attempt, whether or not that attempt succeeds.
        /// </summary>
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();

        internal ZeroMQObject MQObject { get; }
        internal SteelDriveControllerConfig ControllerConfig { get; }

        /// <summary>
        /// The state streams are BehaviorSubjects, so a new subscriber gets the latest value at
        /// once. Before the first sample arrives, that value is the initial one given here (0,
        /// false, default(Length) or null), not a reading from the controller.
        /// </summary>
        public ISubject<int> MotorStepsSubject { get; } = new BehaviorSubject<int>(0);
        public ISubject<int> TargetMotorStepsSubject { get; } = new BehaviorSubject<int>(0);

        public ISubject<Length> PositionSubject { get; } = new BehaviorSubject<Length>(default(Length));
        public ISubject<Length> TargetPositionSubject { get; } = new BehaviorSubject<Length>(default(Length));
        public ISubject<Length> StepLengthSubject { get; } = new BehaviorSubject<Length>(default(Length));
        public ISubject<bool> MovingSubject { get; } = new BehaviorSubject<bool>(false);
        public ISubject<int> LimitStepsSubject { get; } = new BehaviorSubject<int>(0);
        public ISubject<Length> LimitPositionSubject { get; } = new BehaviorSubject<Length>(default(Length));
        /// <summary>
        /// The three temperature streams start as null, so "no reading yet" stays distinct from any
        /// real temperature.
        /// </summary>
        public ISubject<Temperature?> FirstTemperatureSensorSubject { get; } = new BehaviorSubject<Temperature?>(default(Temperature?));
        public ISubject<Temperature?> SecondTemperatureSensorSubject { get; } = new BehaviorSubject<Temperature?>(default(Temperature?));
        public ISubject<Temperature?> AverageTemperatureSubject { get; } = new BehaviorSubject<Temperature?>(default(Temperature?));

        /// <summary>
        /// Notifications and Heartbeats are plain Subjects with no replay: a subscriber sees only
        /// the items pushed after it subscribes.
        /// </summary>
        public ISubject<string> Notifications { get; } = new Subject<string>();
        public ISubject<DateTimeOffset> Heartbeats { get; } = new Subject<DateTimeOffset>();

        /// <summary>
        /// The synchronous IsInSafeState and ConnectionState getters read these two subjects. They
        /// can return at once because a BehaviorSubject always holds a value, which starts as false
        /// and Disconnected.
        /// </summary>
        public ISubject<bool> IsInSafeStateSequence { get; } = new BehaviorSubject<bool>(false);
        public ISubject<ConnectionState> ConnectionStateSequence { get; }
            = new BehaviorSubject<ConnectionState>(ConnectionState.Disconnected);

        /// <summary>
        /// A plain Subject, fed only after a movement-log payload has been converted successfully.
        /// </summary>
        public ISubject<MovementLog> MovementLogs { get; } = new Subject<MovementLog>();

        private readonly InterProcessConfig interProcessConfig;
        private readonly ILogger logger;

        /// <summary>
        /// The order of steps matters. The variables are created first and the DataSamples
        /// subscription last, because a sample can arrive as soon as Subscribe runs. Its handler
        /// reads a variable property when it runs, and that property must already be set. The
        /// subject properties are set by their initializers, which run before this body.
        /// </summary>
        public ZeroMQFocuserClient(
            ZeroMQObject mqObject,
            SteelDriveControllerConfig controllerConfig,
            InterProcessConfig interProcessConfig,
            ILogger logger)
        {
            MQObject = mqObject;
            this.logger = logger;
            ControllerConfig = controllerConfig;
            this.interProcessConfig = interProcessConfig;
            // Each variable gets this client and a string that matches the SampleName member used
            // below to update it, for example "PidTarget" and SampleName.PidTarget.
            IlluminationLevel = new ClientFocuserVariable<IlluminationLevel>(this, "IlluminationLevel");
            TemperatureCompensationSource = new ClientFocuserVariable<TemperatureSource>(this, "TemperatureCompensationSource");
            TemperatureCompensationEnabled = new ClientFocuserVariable<bool>(this, "TemperatureCompensationEnabled");
            TemperatureCompensationPaused = new ClientFocuserVariable<bool>(this, "TemperatureCompensationPaused");
            TemperatureCompensationPeriod = new ClientFocuserVariable<TimeSpan>(this, "TemperatureCompensationPeriod");
            TemperatureCompensationFactor = new ClientFocuserVariable<double>(this, "TemperatureCompensationFactor");
            TemperatureCompensationDelta = new ClientFocuserVariable<Temperature>(this, "TemperatureCompensationDelta");
            Name = new ClientFocuserVariable<string>(this, "Name");
            UseEndstop = new ClientFocuserVariable<bool>(this, "UseEndstop");
            FirstSensorOffset = new ClientFocuserVariable<Temperature>(this, "FirstSensorOffset");
            SecondSensorOffset = new ClientFocuserVariable<Temperature>(this, "SecondSensorOffset");
            PidSource = new ClientFocuserVariable<TemperatureSource>(this, "PidSource");
            PidEnabled = new ClientFocuserVariable<bool>(this, "PidEnabled");
            PidTarget = new ClientFocuserVariable<Temperature>(this, "PidTarget");
            Pwm = new ClientFocuserVariable<PwmLevel>(this, "Pwm");
            MoveCurrent = new ClientFocuserVariable<PotentiometerSetting>(this, "MoveCurrent");
            HoldCurrent = new ClientFocuserVariable<PotentiometerSetting>(this, "HoldCurrent");
            Rcx = new ClientFocuserVariable<PotentiometerSetting>(this, "Rcx");
            Microstepping = new ClientFocuserVariable<Microstepping>(this, "Microstepping");
            JogSteps = new ClientFocuserVariable<int>(this, "JogSteps");
            SingleSteps = new ClientFocuserVariable<int>(this, "SingleSteps");
            Focus = new ClientFocuserVariable<int>(this, "Focus");
            UpDownKeysFlipped = new ClientFocuserVariable<bool>(this, "UpDownKeysFlipped");
            AmbientSensor = new ClientFocuserVariable<TemperatureSensor>(this, "AmbientSensor");
            AutoDewEnabled = new ClientFocuserVariable<bool>(this, "AutoDewEnabled");
            PidDewOffset = new ClientFocuserVariable<Temperature>(this, "PidDewOffset");

            // Maps each sample name to a handler. The handler converts the payload with the
            // matching As helper and either pushes the result to a subject or passes it to the
            // variable's UpdateOnClient. Because the initializer uses the indexer form, a repeated
            // key would replace the earlier handler instead of throwing.
            var sampleExecutors = new Dictionary<SampleName, Action<DataSample>>
            {
                [SampleName.Position] = ds => PositionSubject.OnNext(ds.AsLength()),
                [SampleName.MotorSteps] = ds => MotorStepsSubject.OnNext(ds.As<int>()),
                [SampleName.TargetPosition] = ds => TargetPositionSubject.OnNext(ds.AsLength()),
                [SampleName.TargetMotorPosition] = ds => TargetMotorStepsSubject.OnNext(ds.As<int>()),
                [SampleName.StepLength] = ds => StepLengthSubject.OnNext(ds.AsLength()),
                [SampleName.Moving] = ds => MovingSubject.OnNext(ds.As<bool>()),
                [SampleName.LimitSteps] = ds => LimitStepsSubject.OnNext(ds.As<int>()),
                [SampleName.LimitPosition] = ds => LimitPositionSubject.OnNext(ds.AsLength()),
                [SampleName.FirstTemperatureSensor] = ds => FirstTemperatureSensorSubject.OnNext(ds.AsNullableTemperature()),
                [SampleName.SecondTemperatureSensor] = ds => SecondTemperatureSensorSubject.OnNext(ds.AsNullableTemperature()),
                [SampleName.AverageTemperature] = ds => AverageTemperatureSubject.OnNext(ds.AsNullableTemperature()),
                [SampleName.Notification] = ds => Notifications.OnNext(ds.As<string>()),
                [SampleName.Heartbeats] = ds => Heartbeats.OnNext(ds.As<DateTimeOffset>()),
                [SampleName.InSafeState] = ds => IsInSafeStateSequence.OnNext(ds.As<bool>()),
                [SampleName.ConnectionState] = ds => ConnectionStateSequence.OnNext(ds.AsEnum<ConnectionState>()),
                [SampleName.IlluminationLevel] = ds => IlluminationLevel.UpdateOnClient(ds.As<IlluminationLevel>()),
                [SampleName.TemperatureCompensationSource] =
                    ds => TemperatureCompensationSource.UpdateOnClient(ds.AsEnum<TemperatureSource>()),
                [SampleName.TemperatureCompensationEnabled] =
                    ds => TemperatureCompensationEnabled.UpdateOnClient(ds.As<bool>()),
                [SampleName.TemperatureCompensationPaused] =
                    ds => TemperatureCompensationPaused.UpdateOnClient(ds.As<bool>()),
                [SampleName.TemperatureCompensationPeriod] =
                    ds => TemperatureCompensationPeriod.UpdateOnClient(ds.AsTimeSpan()),
                [SampleName.TemperatureCompensationFactor] =
                    ds => TemperatureCompensationFactor.UpdateOnClient(ds.As<double>()),
                [SampleName.TemperatureCompensationDelta] =
                    ds => TemperatureCompensationDelta.UpdateOnClient(ds.AsTemperature()),
                [SampleName.Name] = ds => Name.UpdateOnClient(ds.As<string>()),
                [SampleName.UseEndstop] = ds => UseEndstop.UpdateOnClient(ds.As<bool>()),
                [SampleName.FirstSensorOffset] = ds => FirstSensorOffset.UpdateOnClient(ds.AsTemperature()),
                [SampleName.SecondSensorOffset] = ds => SecondSensorOffset.UpdateOnClient(ds.AsTemperature()),
                [SampleName.PidSource] = ds => PidSource.UpdateOnClient(ds.AsEnum<TemperatureSource>()),
                [SampleName.PidEnabled] = ds => PidEnabled.UpdateOnClient(ds.As<bool>()),
                [SampleName.PidTarget] = ds => PidTarget.UpdateOnClient(ds.AsTemperature()),
                [SampleName.Pwm] = ds => Pwm.UpdateOnClient(ds.As<PwmLevel>()),
                [SampleName.MoveCurrent] = ds => MoveCurrent.UpdateOnClient(ds.As<PotentiometerSetting>()),
                [SampleName.HoldCurrent] = ds => HoldCurrent.UpdateOnClient(ds.As<PotentiometerSetting>()),
                [SampleName.Rcx] = ds => Rcx.UpdateOnClient(ds.As<PotentiometerSetting>()),
                [SampleName.Microstepping] = ds => Microstepping.UpdateOnClient(ds.As<Microstepping>()),
                [SampleName.JogSteps] = ds => JogSteps.UpdateOnClient(ds.As<int>()),
                [SampleName.SingleSteps] = ds => SingleSteps.UpdateOnClient(ds.As<int>()),
                [SampleName.Focus] = ds => Focus.UpdateOnClient(ds.As<int>()),
                [SampleName.UpDownKeysFlipped] = ds => UpDownKeysFlipped.UpdateOnClient(ds.As<bool>()),
                [SampleName.AmbientSensor] = ds => AmbientSensor.UpdateOnClient(ds.AsEnum<TemperatureSensor>()),
                [SampleName.AutoDewEnabled] = ds => AutoDewEnabled.UpdateOnClient(ds.As<bool>()),
                [SampleName.PidDewOffset] = ds => PidDewOffset.UpdateOnClient(ds.AsTemperature()),
                [SampleName.MovementLogs] = ds =>
                {
                    // A movement log is the one payload converted to a domain object here, so a
                    // failed conversion is logged with the sample text; the exception message
                    // alone does not show the payload.
                    try
                    {
                        // The payload arrives as a MovementLogDto and is turned into a MovementLog
                        // by ToLog before it is published.
                        MovementLogs.OnNext(ds.As<MovementLogDto>().ToLog());
                    }
                    catch (Exception e)
                    {
                        // Not rethrown: an exception leaving the handler would end the
                        // DataSamples subscription, and with it every later sample.
                        logger.Error($"Cannot deserialize movement log. Sample: {ds}. Type: {ds?.GetType()}. Error:\n{e.Message}");
                    }
                }
            };

            // Every incoming item is dispatched on the thread that delivers it, and the handler
            // runs synchronously within that delivery.
            subscriptions.Add(
                MQObject.DataSamples.Subscribe(
                    s =>
                    {
                        // A null item fails this pattern test and ends up in the unknown-type
                        // warning below, just like an object of any other type.
                        if (s is DataSample ds)
                        {
                            logger.Verbose($"Received sample {ds}");

                            // A sample whose name has no entry in the table is logged and dropped.
                            // It changes no subject or variable.
                            if (sampleExecutors.TryGetValue(ds.Name, out Action<DataSample> action))
                            {
                                logger.Verbose($"Updating sample for {ds.Name}");
                                action(ds);
                            }
                            else
                            {
                                logger.Warning($"Found no executor for sample {ds.Name}");
                            }
                        }
                        else
                        {
                            logger.Warning($"Received a sample of unknown type: {s}");
                        }
                    }));
        }

        /// <summary>
        /// The heartbeat period is the controller config's UpdatePeriod. It is not measured from
        /// the heartbeats received.
        /// </summary>
        public TimeSpan HeartbeatPeriod => ControllerConfig.UpdatePeriod;

        /// <summary>
        /// If the register reply fails or times out, the exception comes out of the await and
        /// "Register succeeded" is not logged. Because of ConfigureAwait(false), the code after the
        /// await may run on a thread-pool thread rather than the caller's context.
        /// </summary>
        public async Task ConnectAsync()
        {
            MQObject.BootUpServer();
            logger.Info("Sending Register command");
            await MQObject.SendCommandAwaitReplyAsync(
                        new RegisterCommand(interProcessConfig.RegisterTimeout))
                    .ConfigureAwait(false);
            logger.Info("Register succeeded");
        }

        /// <summary>
        /// Returns the command task directly without awaiting it, so any failure surfaces where the
        /// task is awaited. In Dispose, that is the GetResult call.
        /// </summary>
        public Task DisconnectAsync()
            => MQObject.SendCommandAwaitReplyAsync(new UnregisterCommand(interProcessConfig.UnregisterTimeout));

        public void Dispose()
        {
            // Blocks until the unregister reply or its timeout. GetResult rethrows the original
            // exception, not an AggregateException, so a failed unregister surfaces from Dispose
            // after the subscription below is released. Samples still arrive until then.
            try
            {
                DisconnectAsync().GetAwaiter().GetResult();
            }
            finally
            {
                subscriptions.Dispose();
            }
        }

        /// <summary>
        /// Every operation follows the same pattern: an ExecutingCommand made of a name, a timeout
        /// from ControllerConfig and an optional payload. The returned task completes when the
        /// reply arrives. Entering and leaving safe state both use VariableUpdateTimeout.
        /// </summary>
        public Task ActivateSafeStateAsync()
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.ActivateSafeState,
                    ControllerConfig.VariableUpdateTimeout));

        public Task ResetSafeStateAsync()
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.ResetSafeState,
                    ControllerConfig.VariableUpdateTimeout));

        /// <summary>
        /// Stop and Reset each have their own timeouts, StopTimeout and ResetTimeout. Neither
        /// command carries a payload.
        /// </summary>
        public Task StopAsync()
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.Stop,
                    ControllerConfig.StopTimeout));

        public Task ResetAsync()
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.Reset,
                    ControllerConfig.ResetTimeout));

        /// <summary>
        /// Both MoveToAsync overloads use MoveTimeout and differ only in command name and payload.
        /// This one sends a raw motor step count.
        /// </summary>
        public Task MoveToAsync(int steps)
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.MoveToSteps,
                    ControllerConfig.MoveTimeout,
                    steps));

        /// <summary>
        /// A Length is sent as its Microns value. For example, a 2.5 mm target goes out as 2500
        /// with MoveToPosition.
        /// </summary>
        public Task MoveToAsync(Length position)
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.MoveToPosition,
                    ControllerConfig.MoveTimeout,
                    position.Microns));

        /// <summary>
        /// Setting the position carries the same micron payload as a move but uses
        /// VariableUpdateTimeout, not MoveTimeout.
        /// </summary>
        public Task SetPositionAsync(Length position)
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.SetPosition,
                    ControllerConfig.VariableUpdateTimeout,
                    position.Microns));

        /// <summary>
        /// The step-count counterpart of the call above, sent as SetSteps with the integer
        /// unchanged.
        /// </summary>
        public Task SetPositionAsync(int steps)
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.SetSteps,
                    ControllerConfig.VariableUpdateTimeout,
                    steps));

        /// <summary>
        /// The step length is sent in microns, using the same micron payload as the position
        /// commands.
        /// </summary>
        public Task SetStepLengthAsync(Length stepLength)
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.SetStepLength,
                    ControllerConfig.VariableUpdateTimeout,
                    stepLength.Microns));

        /// <summary>
        /// The relative adjustments use MoveTimeout, like the absolute moves. This overload sends
        /// the delta in microns.
        /// </summary>
        public Task AdjustPositionAsync(Length delta)
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.AdjustPositionByLength,
                    ControllerConfig.MoveTimeout,
                    delta.Microns));

        /// <summary>
        /// Sends the delta as a raw step count, for example -100 for AdjustPositionBySteps.
        /// </summary>
        public Task AdjustPositionAsync(int delta)
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.AdjustPositionBySteps,
                    ControllerConfig.MoveTimeout,
                    delta));

        /// <summary>
        /// The limit can be given in steps or as a Length in microns. Both use
        /// VariableUpdateTimeout.
        /// </summary>
        public Task SetLimitAsync(int steps)
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.SetLimitSteps,
                    ControllerConfig.VariableUpdateTimeout,
                    steps));

        public Task SetLimitAsync(Length position)
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.SetLimitPosition,
                    ControllerConfig.VariableUpdateTimeout,
                    position.Microns));

        /// <summary>
        /// Zero carries no payload but uses MoveTimeout, unlike the other commands without a
        /// payload, which use their own timeouts.
        /// </summary>
        public Task ZeroAsync()
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.Zero,
                    ControllerConfig.MoveTimeout));

        /// <summary>
        /// These explicit members return the subject instances typed as IObservable, so code using
        /// the interface can only subscribe to them.
        /// </summary>
        IObservable<int> ISteelDriveController.MotorStepsSequence => MotorStepsSubject;
        IObservable<int> ISteelDriveController.TargetMotorStepsSequence => TargetMotorStepsSubject;
        IObservable<Length> ISteelDriveController.PositionSequence => PositionSubject;
        IObservable<Length> ISteelDriveController.TargetPositionSequence => TargetPositionSubject;
        IObservable<Length> ISteelDriveController.StepLengthSequence => StepLengthSubject;
        IObservable<bool> ISteelDriveController.MovingSequence => MovingSubject;
        IObservable<int> ISteelDriveController.LimitStepsSequence => LimitStepsSubject;
        IObservable<Length> ISteelDriveController.LimitPositionSequence => LimitPositionSubject;
        IObservable<Temperature?> ISteelDriveController.FirstTemperatureSensorSequence => FirstTemperatureSensorSubject;
        IObservable<Temperature?> ISteelDriveController.AverageTemperatureSequence => AverageTemperatureSubject;
        IObservable<Temperature?> ISteelDriveController.SecondTemperatureSensorSequence => SecondTemperatureSensorSubject;
        IObservable<string> IComponent.Notifications => Notifications;
        IObservable<DateTimeOffset> IComponent.Heartbeats => Heartbeats;
        /// <summary>
        /// Blocks the caller, but FirstAsync on a BehaviorSubject yields the current value during
        /// Subscribe, so Wait returns at once with the last known value.
        /// </summary>
        public bool IsInSafeState => IsInSafeStateSequence.FirstAsync().Wait();
        IObservable<bool> IObservableComponent.IsInSafeStateSequence => IsInSafeStateSequence;
        /// <summary>
        /// Reads the current connection state in the same way. The value is Disconnected until a
        /// ConnectionState sample arrives.
        /// </summary>
        public ConnectionState ConnectionState => ConnectionStateSequence.FirstAsync().Wait();
        IObservable<ConnectionState> IObservableConnectable.ConnectionStateSequence => ConnectionStateSequence;

        /// <summary>
        /// The whole dictionary is sent as the command payload within ImportTimeout. The reply
        /// carries no result that is checked here.
        /// </summary>
        public Task ImportSettingsAsync(IReadOnlyDictionary<string, string> settings)
            => MQObject.SendCommandAwaitReplyAsync(
                new ExecutingCommand(
                    ExecutingCommandName.ImportSettings,
                    ControllerConfig.ImportTimeout,
                    settings));

        /// <summary>
        /// The reply payload must be a string-to-string read-only dictionary. Anything else,
        /// including a null payload, raises an Exception that names the command, the payload and
        /// its type; for a null payload the type part is empty.
        /// </summary>
        public async Task<IReadOnlyDictionary<string, string>> ExportSettingsAsync()
        {
            var r =
                await MQObject.SendCommandAwaitReplyAsync(
                            new ExecutingCommand(
                                ExecutingCommandName.ExportSettings,
                                ControllerConfig.ExportTimeout))
                        .ConfigureAwait(false);
            if (r.Payload is IReadOnlyDictionary<string, string> d)
            {
                return d;
            }
            else
            {
                throw new Exception($"{ExecutingCommandName.ExportSettings} received {r.Payload} of type {r.Payload?.GetType()}.");
            }
        }

        /// <summary>
        /// AsObservable hides the subject, so a subscriber cannot push logs, unlike through the
        /// public MovementLogs property.
        /// </summary>
        public IObservable<MovementLog> MovementLogsSequence => MovementLogs.AsObservable();

        /// <summary>
        /// Each variable appears twice: publicly as IClientFocuserVariable and explicitly as
        /// IFocuserVariable for ISteelDriveController. Both return the instance created in the
        /// constructor, which UpdateOnClient keeps current from incoming samples.
        /// </summary>
        public IClientFocuserVariable<IlluminationLevel> IlluminationLevel { get; }

        IFocuserVariable<IlluminationLevel> ISteelDriveController.IlluminationLevel => IlluminationLevel;

        public IClientFocuserVariable<TemperatureSource> TemperatureCompensationSource { get; }

        IFocuserVariable<TemperatureSource> ISteelDriveController.TemperatureCompensationSource
            => TemperatureCompensationSource;

        public IClientFocuserVariable<bool> TemperatureCompensationEnabled { get; }

        IFocuserVariable<bool> ISteelDriveController.TemperatureCompensationEnabled
            => TemperatureCompensationEnabled;

        public IClientFocuserVariable<bool> TemperatureCompensationPaused { get; }

        IFocuserVariable<bool> ISteelDriveController.TemperatureCompensationPaused
            => TemperatureCompensationPaused;

        public IClientFocuserVariable<TimeSpan> TemperatureCompensationPeriod { get; }

        IFocuserVariable<TimeSpan> ISteelDriveController.TemperatureCompensationPeriod
            => TemperatureCompensationPeriod;

        public IClientFocuserVariable<double> TemperatureCompensationFactor { get; }

        IFocuserVariable<double> ISteelDriveController.TemperatureCompensationFactor
            => TemperatureCompensationFactor;

        public IClientFocuserVariable<Temperature> TemperatureCompensationDelta { get; }

        IFocuserVariable<Temperature> ISteelDriveController.TemperatureCompensationDelta
            => TemperatureCompensationDelta;

        /// <summary>
        /// The controller's name is held as a variable fed by the Name sample, like every other
        /// setting.
        /// </summary>
        public IClientFocuserVariable<string> Name { get; }

        IFocuserVariable<string> ISteelDriveController.Name => Name;

        public IClientFocuserVariable<bool> UseEndstop { get; }

        IFocuserVariable<bool> ISteelDriveController.UseEndstop => UseEndstop;

        public IClientFocuserVariable<Temperature> FirstSensorOffset { get; }

        IFocuserVariable<Temperature> ISteelDriveController.FirstSensorOffset => FirstSensorOffset;

        public IClientFocuserVariable<Temperature> SecondSensorOffset { get; }

        IFocuserVariable<Temperature> ISteelDriveController.SecondSensorOffset => SecondSensorOffset;

        public IClientFocuserVariable<TemperatureSource> PidSource { get; }

        IFocuserVariable<TemperatureSource> ISteelDriveController.PidSource => PidSource;

        public IClientFocuserVariable<bool> PidEnabled { get; }

        IFocuserVariable<bool> ISteelDriveController.PidEnabled => PidEnabled;

        public IClientFocuserVariable<Temperature> PidTarget { get; }

        IFocuserVariable<Temperature> ISteelDriveController.PidTarget => PidTarget;

        public IClientFocuserVariable<PwmLevel> Pwm { get; }

        IFocuserVariable<PwmLevel> ISteelDriveController.Pwm => Pwm;

        public IClientFocuserVariable<PotentiometerSetting> MoveCurrent { get; }

        IFocuserVariable<PotentiometerSetting> ISteelDriveController.MoveCurrent => MoveCurrent;

        public IClientFocuserVariable<PotentiometerSetting> HoldCurrent { get; }

        IFocuserVariable<PotentiometerSetting> ISteelDriveController.HoldCurrent => HoldCurrent;

        public IClientFocuserVariable<PotentiometerSetting> Rcx { get; }

        IFocuserVariable<PotentiometerSetting> ISteelDriveController.Rcx => Rcx;

        /// <summary>
        /// Updated from the Microstepping sample through As&lt;Microstepping&gt;, not AsEnum,
        /// unlike TemperatureSource and TemperatureSensor.
        /// </summary>
        public IClientFocuserVariable<Microstepping> Microstepping { get; }

        IFocuserVariable<Microstepping> ISteelDriveController.Microstepping => Microstepping;

        public IClientFocuserVariable<int> JogSteps { get; }

        IFocuserVariable<int> ISteelDriveController.JogSteps => JogSteps;

        public IClientFocuserVariable<int> SingleSteps { get; }

        IFocuserVariable<int> ISteelDriveController.SingleSteps => SingleSteps;

        /// <summary>
        /// Focus is an int variable fed by its own sample. It is separate from the MotorSteps and
        /// Position subjects.
        /// </summary>
        public IClientFocuserVariable<int> Focus { get; }

        IFocuserVariable<int> ISteelDriveController.Focus => Focus;

        public IClientFocuserVariable<bool> UpDownKeysFlipped { get; }

        IFocuserVariable<bool> ISteelDriveController.UpDownKeysFlipped => UpDownKeysFlipped;

        public IClientFocuserVariable<TemperatureSensor> AmbientSensor { get; }

        IFocuserVariable<TemperatureSensor> ISteelDriveController.AmbientSensor => AmbientSensor;

        public IClientFocuserVariable<bool> AutoDewEnabled { get; }

        IFocuserVariable<bool> ISteelDriveController.AutoDewEnabled => AutoDewEnabled;

        /// <summary>
        /// Adding a variable takes four pieces: a constructor line, a table entry keyed by the
        /// matching SampleName, and this pair of properties. Without the table entry, its samples
        /// only produce the missing-executor warning.
        /// </summary>
        public IClientFocuserVariable<Temperature> PidDewOffset { get; }

        IFocuserVariable<Temperature> ISteelDriveController.PidDewOffset => PidDewOffset;
    }
}
