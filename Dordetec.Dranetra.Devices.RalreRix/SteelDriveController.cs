/*
 * Drives a stepper device over a querying serial link and exposes its state as observable
 * sequences. A single semaphore serializes all device queries and most pushes into the subjects.
 * Motion commands go through ExecuteAsync, which publishes the active command and then waits for
 * the first matching state, override or error. A periodic updater, started by the private
 * ConnectAsync, polls the summary, resolution, movement logs and non-summary variables and pushes
 * each result into states. Failures flagged RequiresDrop fill a bucket; when it overflows, safe
 * state starts, which blocks commands other than stop until ResetSafeStateAsync succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Dranetra.Data;
using Dranetra.Devices;
using Dordetec.Dranetra.Devices.RalreRix.Commands;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.Protocol;
using Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries;
using Dordetec.Dranetra.Devices.ControlPatterns;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Dordetec.ControlPatterns.Primitives;
using Dordetec.Functional;
using Dordetec.Logging.Interfaces;

namespace Dordetec.Dranetra.Devices.RalreRix
{
    /// <summary>
    /// Provides operations on <see cref="SteelDriveController"/>.
    /// </summary>
    /// <threadsafety instance="true"/>
    public sealed class SteelDriveController : ISteelDriveController
    {
        /// <summary>
        /// Every variable field must be assigned before the reflection scan further down, because
        /// that scan reads the fields' current values and an unassigned field is still null and is
        /// filtered out.
        /// </summary>
        public SteelDriveController(SteelDriveControllerConfig config, IQueryingCommunicator<byte[], byte, IReply> communicator, ILogger logger)
        {
            this.config = config;
            this.communicator = communicator;
            this.logger = logger;

            // inSummary: true marks the six variables whose values come from the summary reply.
            // UpdateAsync sets them directly from that reply; every other variable is polled one
            // by one.
            this.illuminationLevel = new FocuserVariable<IlluminationLevel>(this, Query.IlluminationHandler);
            this.temperatureCompensationSource = new FocuserVariable<TemperatureSource>(this, Query.Temperature.Compensation.TemperatureCompensationSourceHandler);
            this.temperatureCompensationEnabled = new FocuserVariable<bool>(this, Query.Temperature.Compensation.TemperatureCompensationEnabledHandler, inSummary: true);
            this.temperatureCompensationPaused = new FocuserVariable<bool>(this, Query.Temperature.Compensation.TemperatureCompensationPausedHandler);
            this.temperatureCompensationPeriod = new FocuserVariable<TimeSpan>(this, Query.Temperature.Compensation.TemperatureCompensationPeriodHandler);
            this.temperatureCompensationFactor = new FocuserVariable<double>(this, Query.Temperature.Compensation.TemperatureCompensationFactorHandler);
            this.temperatureCompensationDelta = new FocuserVariable<Temperature>(this, Query.Temperature.Compensation.TemperatureCompensationDeltaHandler);
            this.name = new FocuserVariable<string>(this, Query.NameHandler, inSummary: true);
            this.useEndstop = new FocuserVariable<bool>(this, Query.Position.EndstopHandler);
            this.firstSensorOffset = new FocuserVariable<Temperature>(this, Query.Temperature.FirstSensorOffsetHandler);
            this.secondSensorOffset = new FocuserVariable<Temperature>(this, Query.Temperature.SecondSensorOffsetHandler);
            this.pidSource = new FocuserVariable<TemperatureSource>(this, Query.Pid.PidSourceHandler);
            this.pidEnabled = new FocuserVariable<bool>(this, Query.Pid.PidEnabledHandler, inSummary: true);
            this.pidTarget = new FocuserVariable<Temperature>(this, Query.Pid.PidTargetHandler, inSummary: true);
            this.pwm = new FocuserVariable<PwmLevel>(this, Query.Pid.PwmHandler, inSummary: true);
            this.moveCurrent = new FocuserVariable<PotentiometerSetting>(this, Query.Motor.MoveCurrentHandler);
            this.holdCurrent = new FocuserVariable<PotentiometerSetting>(this, Query.Motor.HoldCurrentHandler);
            this.rcx = new FocuserVariable<PotentiometerSetting>(this, Query.Motor.RcxHandler);
            this.microstepping = new FocuserVariable<Microstepping>(this, Query.Motor.MicrosteppingHandler);
            this.jogSteps = new FocuserVariable<int>(this, Query.Motor.JogStepsHandler);
            this.singleSteps = new FocuserVariable<int>(this, Query.Motor.SingleStepsHandler);
            this.focus = new FocuserVariable<int>(this, Query.Position.FocusHandler, inSummary: true);
            this.upDownKeysFlipped = new FocuserVariable<bool>(this, Query.Position.UpDownKeysFlippedHandler);
            this.ambientSensor = new FocuserVariable<TemperatureSensor>(this, Query.Pid.AmbientSensorHandler);
            this.autoDewEnabled = new FocuserVariable<bool>(this, Query.Pid.AutoDewEnabledHandler);
            this.pidDewOffset = new FocuserVariable<Temperature>(this, Query.Pid.PidDewOffset);


            // Collects each non-public instance field whose value is an IVariable. Subjects, the
            // config and other fields fail the cast, become null and are dropped by NonNull.
            var allVariables = GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Select(field => field.GetValue(this) as IVariable)
                .NonNull()
                .ToList();

            // Only these variables are asked to update themselves in UpdateAsync. Summary
            // variables are excluded because the summary already carries their values.
            this.nonSummaryVariables = allVariables
                .Where(v => !v.InSummary)
                .ToList();

            // ToDictionary throws on a repeated Name, so every variable name must be unique.
            // Export and import use these names as keys.
            this.exportingVariables = allVariables
                .ToDictionary(v => v.Name);


            // The bucket gets its drop count and its period in whole milliseconds from the config.
            // Its Overflowed handler logs the error and starts safe state without awaiting the
            // returned task.
            bucket = new SlimBucket(config.BucketDrops, (int)config.BucketPeriod.TotalMilliseconds, true);
            bucket.Overflowed += (o, e) =>
            {
                LogError("Bucket overflowed");
                ActivateSafeStateAsync();
            };
            // Only errors with RequiresDrop count toward the bucket. Every ErrorOccurrence created
            // in this class passes true for that flag.
            subscriptions.Add(
                errors.Where(e => e.RequiresDrop).Subscribe(_ => bucket.RegisterFailure())
                );


            // The manager receives the same semaphore and wraps the private connect and disconnect
            // methods. Connect uses UpdateTimeout as its timeout and disconnect uses MoveTimeout.
            connectionManager = new ConnectionManagerBuilder(semaphore)
                .SetConnect(ConnectAsync, config.UpdateTimeout)
                .SetDisconnect(DisconnectAsync, config.MoveTimeout)
                .GetManager();
        }

        /// <summary>
        /// The updater is disposed first so no further polling pushes into subjects that are about
        /// to be disposed. The semaphore is disposed last, after every subject.
        /// </summary>
        public void Dispose()
        {
            updater?.Dispose();
            subscriptions.Dispose();

            isInSafeState.Dispose();

            connectionManager.Dispose();

            firstTemperatureSensor.Dispose();
            secondTemperatureSensor.Dispose();
            averageTemperature.Dispose();

            illuminationLevel.Dispose();
            temperatureCompensationSource.Dispose();
            temperatureCompensationEnabled.Dispose();
            temperatureCompensationPaused.Dispose();
            temperatureCompensationPeriod.Dispose();
            temperatureCompensationFactor.Dispose();
            temperatureCompensationDelta.Dispose();
            name.Dispose();
            useEndstop.Dispose();
            firstSensorOffset.Dispose();
            secondSensorOffset.Dispose();
            pidSource.Dispose();
            pidEnabled.Dispose();
            pidTarget.Dispose();
            pwm.Dispose();
            moveCurrent.Dispose();
            holdCurrent.Dispose();
            rcx.Dispose();
            microstepping.Dispose();
            singleSteps.Dispose();
            jogSteps.Dispose();
            focus.Dispose();
            upDownKeysFlipped.Dispose();
            ambientSensor.Dispose();
            autoDewEnabled.Dispose();
            pidDewOffset.Dispose();

            movementLogs.Dispose();
            notifications.Dispose();
            commands.Dispose();
            errors.Dispose();
            overrides.Dispose();
            states.Dispose();

            semaphore.Dispose();
        }

        private readonly IQueryingCommunicator<byte[], byte, IReply> communicator;
        /// <summary>
        /// A single-permit lock that is not reentrant. Code that holds it may start a method that
        /// also takes it, but must not await that method until it has released the lock.
        /// DisconnectAsync, ActivateSafeStateAsync and ImportSettingsAsync rely on this.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();

        private readonly SteelDriveControllerConfig config;
        private readonly ILogger logger;

        #region Watchdog 
        /// <summary>
        /// Counts failures reported through errors; overflow triggers safe state.
        /// </summary>
        private readonly IBucket bucket;
        #endregion

        #region Connection 

        private readonly ConnectionManager connectionManager;

        /// <summary>
        /// Null before the first connect and after a disconnect. The private ConnectAsync replaces
        /// it.
        /// </summary>
        private Updater updater;

        #endregion

        #region Protocol

        /// <summary>
        /// Runs one motion command from start to outcome within a single timeout that covers both
        /// the lock wait and the wait for a result. Under the lock it builds the command from the
        /// latest state and checks it. It then becomes the leader, which sends the query, or a
        /// follower, which only waits because an equal active command is already running. Example:
        /// a move is active and a stop arrives. If the two are not consistent, an override naming
        /// the move is published, so the move's caller fails with OccurrenceException, and the stop
        /// is sent.
        /// </summary>
        private async Task ExecuteAsync(Func<State, Command> commandProvider, TimeSpan timeout)
        {
            using (var cts = new CancellationTokenSource(timeout))
            {
                // Stays false until the legality check passes. Failures up to that point, such as
                // a lock-wait timeout or an exception from the command provider, are rethrown
                // unchanged instead of being wrapped and published.
                bool commandValid = false;
                Command command = null;
                // Only the leader sends the query, publishes an unexpected failure on errors, and
                // clears the active command.
                bool isLeader = true;
                try
                {
                    Task<IOccurrence> occurrenceTask;
                    using (await semaphore.LockAsync(cts.Token).ConfigureAwait(false))
                    {
                        // The provider runs under the lock with states.Value. An exception it
                        // throws, such as the negative-target check in AdjustPositionAsync,
                        // reaches the caller as is.
                        command = commandProvider(states.Value);
                        AssertNormalCommandLegal(command);
                        commandValid = true;

                        var activeCommand = commands.Value;
                        if (activeCommand == null)
                        {
                            // With no active command, this command becomes the active one.
                            commands.OnNext(command);
                        }
                        else if (command.IsConsistent(activeCommand))
                        {
                            // A consistent command joins the running one instead of sending its
                            // own query. It waits for the same outcome and leaves the active
                            // command untouched.
                            isLeader = false;
                        }
                        else
                        {
                            // The active command is replaced. The override carries the replaced
                            // command so that only that command's waiter treats it as its outcome.
                            overrides.OnNext(new PreviousOverriddenOccurrence<Command>(activeCommand, command));
                            commands.OnNext(command);
                        }

                        if (isLeader)
                        {
                            // Sent while still holding the lock, so no update or setter query can
                            // interleave on the link.
                            await SendQueryAsync(command.Query, cts.Token).ConfigureAwait(false);
                        }

                        // Subscribes before the lock is released, so no state pushed by
                        // UpdateAsync can be missed. Skip(1) drops the BehaviorSubject's replay of
                        // the current state, so only states pushed after the send are checked. Any
                        // error from any source also ends the wait. ObserveOn keeps the rest of
                        // this method out of the OnNext call of the code that pushed the
                        // occurrence, which may hold the semaphore.
                        occurrenceTask = states
                            .Skip(1)
                            .Select(command.CheckState)
                            .NonNull()
                            .Merge(overrides.Where(o => DoesOverrideApply(o, command)))
                            .Merge(errors)
                            .FirstAsync()
                            .ObserveOn(TaskPoolScheduler.Default)
                            .ToTask(cts.Token);
                    }

                    // Awaited outside the lock so the updater can push the states that this wait
                    // depends on.
                    var occurrence = await occurrenceTask.ConfigureAwait(false);

                    // A blank occurrence means success. A warning is logged but still counts as
                    // success. Every other occurrence, including errors and overrides, is thrown.
                    switch (occurrence)
                    {
                        case BlankOccurrence _:
                            return;
                        case WarningOccurrence w:
                            LogWarning(w.Message);
                            return;
                        default:
                            throw new OccurrenceException(occurrence);
                    }
                }
                catch when (!commandValid) { throw; } // Rethrow errors in internal code
                catch (OccurrenceException) { throw; } // Rethrow errors in waiting for occurrences
                catch (Exception unexpected)
                {
                    // Reached for failures after validation, for example a failed send or the
                    // timeout cancelling the wait. The leader logs the failure and publishes it on
                    // errors, which ends every other pending wait, including its followers', and
                    // counts toward the bucket. Followers only throw.
                    var message = unexpected.GetFullInfo();
                    var eo = new ErrorOccurrence(message, true);
                    if (isLeader)
                    {
                        LogError(message);

                        // Waits without a token because the timeout source may already be
                        // cancelled.
                        using (await semaphore.LockAsync().ConfigureAwait(false))
                        {
                            errors.OnNext(eo);
                        }
                    }
                    throw new OccurrenceException(eo);
                }
                finally
                {
                    // Clears the active command only if it is still this command. If a newer
                    // command overrode it, the newer one stays active.
                    if (isLeader)
                    {
                        using (await semaphore.LockAsync().ConfigureAwait(false))
                        {
                            if (ReferenceEquals(command, commands.Value))
                            {
                                commands.OnNext(null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An override that names a replaced command applies only to that exact instance. Overrides
        /// such as "Disconnecting" and "Safe state" apply to every command except stops, so the
        /// stop started right after them keeps waiting.
        /// </summary>
        private bool DoesOverrideApply(IOverriddenOccurrence @override, Command command)
        {
            if (@override is IPreviousOverriddenOccurrence<Command> oo)
            {
                return ReferenceEquals(oo.Previous, command);
            }
            return !(command is StopCommand);
        }

        /// <summary>
        /// Called under the lock in ExecuteAsync. The InvalidOperationException it throws counts as
        /// a validation failure and reaches the caller unwrapped.
        /// </summary>
        private void AssertNormalCommandLegal(Command command)
        {
            var connectionState = connectionManager.ConnectionState;
            // A stop is allowed while connecting or disconnecting and even in safe state, because
            // the check returns before the safe-state test. Every other command needs a full
            // connection and no safe state.
            if ((command is StopCommand) && (connectionState == ConnectionState.Connected || connectionState == ConnectionState.Connecting || connectionState == ConnectionState.Disconnecting))
            {
                return;
            }
            if (connectionState != ConnectionState.Connected)
            {
                throw new InvalidOperationException($"Cannot execute {command} while connection is {connectionState}.");
            }
            if (isInSafeState.Value)
            {
                throw new InvalidOperationException($"Cannot execute {command} while in safe state.");
            }
        }

        /// <summary>
        /// Sends a single setter query under the lock without tracking a command or waiting for a
        /// state, so the change shows in states only after the next update. callerName is filled in
        /// by the compiler with the calling member's name for the error messages. Unlike stop
        /// commands, it is refused while connecting.
        /// </summary>
        private async Task ExecuteSpecialSetterAsync(Func<State, OkQuery> queryProvider, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
        {
            using (var cts = new CancellationTokenSource(config.VariableUpdateTimeout))
            {
                using (await semaphore.LockAsync(cts.Token).ConfigureAwait(false))
                {
                    if (!connectionManager.IsConnected)
                    {
                        throw new InvalidOperationException($"Cannot execute {callerName} while not connected.");
                    }
                    if (isInSafeState.Value)
                    {
                        throw new InvalidOperationException($"Cannot execute {callerName} while in safe state.");
                    }
                    var query = queryProvider(states.Value);
                    await SendQueryAsync(

                        query,
                        cts.Token

                        ).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The value is recorded locally through SetControllerSideOnly only after the device
        /// accepted the query. If the send throws or times out, the variable keeps its old value.
        /// No connection or safe-state check is made here.
        /// </summary>
        internal async Task SetVariableAsync<T>(FocuserVariable<T> variable, T value, OkQuery query)
        {
            using (var cts = new CancellationTokenSource(config.VariableUpdateTimeout))
            {
                using (await semaphore.LockAsync(cts.Token).ConfigureAwait(false))
                {
                    await SendQueryAsync(

                        query,
                        cts.Token

                        ).ConfigureAwait(false);
                    variable.SetControllerSideOnly(value);
                }
            }
        }

        /// <summary>
        /// Takes no lock itself; the other methods here that call it take the semaphore first so
        /// queries cannot interleave. A reply that is not an IValueReply&lt;T&gt; raises a plain
        /// Exception, which ExecuteAsync wraps as an ErrorOccurrence and UpdateAsync logs.
        /// </summary>
        internal async Task<T> SendQueryAsync<T>(IQuery<T> query, CancellationToken token)
        {
            var reply = await communicator
                .QueryAsync<IReply>(query.BytesToSend, query.Parse, token)
                .ConfigureAwait(false);
            if (reply is IValueReply<T> v)
            {
                return v.Value;
            }
            throw new Exception($"Unexpected reply: {reply}.");
        }

        #endregion

        #region Observability

        /// <summary>
        /// Holds the active command, or null when none is active. It also feeds the target
        /// sequences.
        /// </summary>
        private readonly BehaviorSubject<Command> commands = new BehaviorSubject<Command>(null);
        /// <summary>
        /// Carries every failure from commands, updates and the updater. Each one ends all pending
        /// ExecuteAsync waits.
        /// </summary>
        private readonly Subject<ErrorOccurrence> errors = new Subject<ErrorOccurrence>();
        private readonly Subject<IOverriddenOccurrence> overrides = new Subject<IOverriddenOccurrence>();

        private readonly Subject<string> notifications = new Subject<string>();
        public IObservable<string> Notifications
            => notifications.AsObservable();

        /// <summary>
        /// Emits one timestamp per pushed state. Because states is a BehaviorSubject, a subscriber
        /// also gets one stamp right away.
        /// </summary>
        public IObservable<DateTimeOffset> Heartbeats
            => states.Select(_ => DateTimeOffset.UtcNow);
        /// <summary>
        /// Returns the updater's polling interval, the expected gap between heartbeats.
        /// </summary>
        public TimeSpan HeartbeatPeriod
            => config.UpdatePeriod;

        #endregion

        #region Connecting

        /// <summary>
        /// The public pair goes through the manager, which calls the private overloads below.
        /// </summary>
        public Task ConnectAsync() => connectionManager.ConnectAsync();

        public Task DisconnectAsync() => connectionManager.DisconnectAsync();

        public IObservable<ConnectionState> ConnectionStateSequence => connectionManager.ConnectionStateSequence;

        public ConnectionState ConnectionState => connectionManager.ConnectionState;

        /// <summary>
        /// The order matters: open the link, wait AfterConnectDelay, enable CRC, then run one
        /// forced update that rethrows so a failing device fails the connect. Only after that does
        /// periodic polling start, with failures published instead of thrown and movement logs
        /// emitted. The first update drops any logs it reads and moves the log window start to now.
        /// </summary>
        private async Task ConnectAsync(CancellationToken token)
        {
            await communicator.ConnectAsync(token).ConfigureAwait(false);

            await Task.Delay(config.AfterConnectDelay, token).ConfigureAwait(false);
            await EnableCrcAsync(token).ConfigureAwait(false);

            await UpdateAsync(token, true, true, false, false).ConfigureAwait(false);

            if (updater != null)
            {
                await updater.DisposeAsync().ConfigureAwait(false);
            }
            updater = new Updater(
                t => UpdateAsync(t, false, false, true, true),
                config.UpdatePeriod,
                e =>
                {
                    // The updater's error callback takes the semaphore synchronously, blocking the
                    // calling thread until the lock is free.
                    using (semaphore.Lock())
                    {
                        errors.OnNext(new ErrorOccurrence(e.GetFlatFullInfo("\n"), true));
                    }
                },
                logger
                );
        }

        private async Task EnableCrcAsync(CancellationToken token)
        {
            // Sent without a checksum, because the device may not check them yet. The parsing
            // session accepts replies with and without one.
            await SendQueryAsync(Query.GetEnableCrcQuery(addChecksum: false), token).ConfigureAwait(false);
        }

        private async Task DisconnectAsync(CancellationToken token)
        {
            // The override ends every pending non-stop command first. The stop is started under
            // the lock but awaited only after release, because ExecuteAsync needs the same lock
            // and awaiting it here would deadlock.
            Task stopTask;
            using (await semaphore.LockAsync(token).ConfigureAwait(false))
            {
                overrides.OnNext(new OverriddenOccurrence<string>("Disconnecting"));

                stopTask = ExecuteAsync(_ => new StopCommand(), config.StopTimeout);
            }

            await stopTask.ConfigureAwait(false);
            // Polling stops only after the stop has finished, because the stop waits on states
            // that the updater pushes; the link opened in connect is closed last.
            await updater.DisposeAsync().ConfigureAwait(false);
            // Cleared so the next connect does not dispose it again and Dispose skips it.
            updater = null;
            await communicator.DisconnectAsync(token).ConfigureAwait(false);
        }

        #endregion

        #region Logging

        /// <summary>
        /// Each log helper writes to the logger and mirrors the message on Notifications with a
        /// level prefix.
        /// </summary>
        private void LogInfo(string message)
        {
            logger.Info(message);
            notifications.OnNext("INFO: " + message);
        }

        private void LogWarning(string message)
        {
            logger.Warning(message);
            notifications.OnNext("WARNING: " + message);
        }

        private void LogError(string message)
        {
            logger.Error(message);
            notifications.OnNext("ERROR: " + message);
        }

        #endregion

        #region Controlling

        /// <summary>
        /// Negative targets throw synchronously from this non-async method, before any task exists.
        /// </summary>
        public Task MoveToAsync(int steps)
        {
            if (steps < 0)
            {
                throw new ArgumentOutOfRangeException($"Cannot move to {steps}.");
            }
            return ExecuteAsync(_ => new MoveCommand(steps), config.MoveTimeout);
        }

        /// <summary>
        /// The conversion to steps happens inside the provider, under the lock, using the step
        /// length in the latest state.
        /// </summary>
        public Task MoveToAsync(Length position)
        {
            if (position < Length.Zero)
            {
                throw new ArgumentOutOfRangeException($"Cannot move to {position.Microns}μm.");
            }
            return ExecuteAsync(state => new MoveCommand(state.ConvertToSteps(position)), config.MoveTimeout);
        }

        /// <summary>
        /// Uses StopTimeout and, per AssertNormalCommandLegal, is accepted while connecting, while
        /// disconnecting and in safe state.
        /// </summary>
        public Task StopAsync() => ExecuteAsync(_ => new StopCommand(), config.StopTimeout);

        public Task ZeroAsync() => ExecuteAsync(_ => new ZeroCommand(), config.MoveTimeout);

        #endregion

        #region Focusing

        /// <summary>
        /// Goes through ExecuteSpecialSetterAsync, so nothing waits for motion, and the Length form
        /// converts using the state current under the lock.
        /// </summary>
        public Task SetPositionAsync(Length position)
        {
            if (position < Length.Zero)
            {
                throw new ArgumentOutOfRangeException("Cannot set negative position.");
            }
            return ExecuteSpecialSetterAsync(state => Query.Position.GetPositionSetter(state.ConvertToSteps(position)));
        }

        public Task SetPositionAsync(int steps)
        {
            if (steps < 0)
            {
                throw new ArgumentOutOfRangeException("Cannot set negative position.");
            }
            return ExecuteSpecialSetterAsync(_ => Query.Position.GetPositionSetter(steps));
        }

        /// <summary>
        /// Zero is rejected as well as negative values. UpdateAsync reads the same resolution
        /// handler each cycle to build State.
        /// </summary>
        public Task SetStepLengthAsync(Length stepLength)
        {
            if (stepLength <= Length.Zero)
            {
                throw new ArgumentOutOfRangeException("Cannot set non-positive step length.");
            }
            return ExecuteSpecialSetterAsync(_ => Query.Position.ResolutionHandler.GetSetterQuery(stepLength));
        }

        /// <summary>
        /// A limit must be at least one step, or a positive length for the Length overload.
        /// </summary>
        public Task SetLimitAsync(int steps)
        {
            if (steps <= 0)
            {
                throw new ArgumentOutOfRangeException("Cannot set non-positive limit.");
            }
            return ExecuteSpecialSetterAsync(_ => Query.Position.LimitHandler.GetSetterQuery(steps));
        }

        public Task SetLimitAsync(Length position)
        {
            if (position <= Length.Zero)
            {
                throw new ArgumentOutOfRangeException("Cannot set non-positive limit.");
            }
            return ExecuteSpecialSetterAsync(state => Query.Position.LimitHandler.GetSetterQuery(state.ConvertToSteps(position)));
        }

        /// <summary>
        /// Computed from the last polled position, not from an active command's target. Example:
        /// position 1000 µm with delta −1500 µm gives −500 µm and throws, and the exception reaches
        /// the caller unwrapped.
        /// </summary>
        public Task AdjustPositionAsync(Length delta) => ExecuteAsync(state =>
        {
            var position = state.Position + delta;
            if (position < Length.Zero) // replicating the behavior of the firmware
            {
                throw new ArgumentOutOfRangeException("Cannot move to negative position.");
            }
            return new MoveCommand(state.ConvertToSteps(position));
        }, config.MoveTimeout);

        /// <summary>
        /// Example: summary position 200 with delta −50 gives MoveCommand(150). A delta of −300
        /// gives −100 and throws before anything is sent.
        /// </summary>
        public Task AdjustPositionAsync(int delta) => ExecuteAsync(state =>
        {
            var steps = state.Summary.Position + delta;
            if (steps < 0) // replicating the behavior of the firmware
            {
                throw new ArgumentOutOfRangeException("Cannot move to negative position.");
            }
            return new MoveCommand(steps);
        }, config.MoveTimeout);

        #endregion

        #region Miscellaneous

        /// <summary>
        /// The whole sequence runs under the lock within ResetTimeout: reset query,
        /// AfterResetDelay, then CRC enabled again as on connect. Resetting lastVariableUpdate to
        /// MinValue makes the next update refresh every non-summary variable, since now minus
        /// MinValue exceeds any realistic VariableDecay. Safe state does not block this method.
        /// </summary>
        public async Task ResetAsync()
        {
            using (var cts = new CancellationTokenSource(config.ResetTimeout))
            {
                using (await semaphore.LockAsync(cts.Token))
                {
                    var state = ConnectionState;
                    if (state != ConnectionState.Connected)
                    {
                        throw new InvalidOperationException($"Cannot execute {nameof(ResetAsync)} while {state}.");
                    }

                    await SendQueryAsync(Query.ResetQuery, cts.Token).ConfigureAwait(false);
                    await Task.Delay(config.AfterResetDelay, cts.Token).ConfigureAwait(false);
                    await EnableCrcAsync(cts.Token).ConfigureAwait(false);

                    lastVariableUpdate = DateTimeOffset.MinValue;
                }
            }
        }

        /// <summary>
        /// Builds name-to-text pairs from the exporting variables, then lets each special handler
        /// add entries from the latest state. Holding the lock keeps an update from changing values
        /// partway through. A handler key equal to a variable name overwrites that entry.
        /// </summary>
        public async Task<IReadOnlyDictionary<string, string>> ExportSettingsAsync()
        {
            using (var cts = new CancellationTokenSource(config.ExportTimeout))
            {
                using (await semaphore.LockAsync(cts.Token).ConfigureAwait(false))
                {
                    var state = ConnectionState;
                    if (state != ConnectionState.Connected)
                    {
                        throw new InvalidOperationException($"Cannot export settings when {state}.");
                    }

                    var ret = new Dictionary<string, string>();
                    foreach (var v in exportingVariables.Values)
                    {
                        ret[v.Name] = v.GetFormattedValue();
                    }
                    var st = states.Value;
                    foreach (var handler in specialHandlers)
                    {
                        handler.Export(st, ret);
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// Settings are matched to variables before the lock is taken. Keys that match no exporting
        /// variable produce no pack and are ignored here, though special handlers still see the
        /// whole dictionary.
        /// </summary>
        public async Task ImportSettingsAsync(IReadOnlyDictionary<string, string> settings)
        {
            var importPacks = settings
                .Choose(s => exportingVariables.TryGetValue(s.Key).Map(v => v.GetImportingSetter(s.Value)))
                .ToList();

            using (var cts = new CancellationTokenSource(config.ImportTimeout))
            {
                using (await semaphore.LockAsync(cts.Token).ConfigureAwait(false))
                {
                    var state = ConnectionState;
                    if (state != ConnectionState.Connected)
                    {
                        throw new InvalidOperationException($"Cannot import settings when {state}.");
                    }
                    // Each setter is sent and then applied locally. If one fails, the loop stops
                    // and the settings already sent stay on the device.
                    foreach (var pack in importPacks)
                    {
                        await SendQueryAsync(pack.Setter, cts.Token).ConfigureAwait(false);
                        pack.Applier();
                    }
                    // After the handler queries, an update without forced refresh is started but
                    // not awaited. It waits on the semaphore until this method releases it, and
                    // since it does not rethrow, its failures go to errors.
                    foreach (var handler in specialHandlers)
                    {
                        if (handler.TryGetImportingQuery(settings).TryGetValue(out var query))
                        {
                            await SendQueryAsync(query, cts.Token).ConfigureAwait(false);
                        }
                    }

                    // no need to wait
#pragma warning disable CS4014
                    UpdateAsync(CancellationToken.None, false, false, false, true);
#pragma warning restore CS4014
                }
            }
        }

        /// <summary>
        /// True blocks ExecuteAsync commands other than stop and the special setters. Reset,
        /// export, import and SetVariableAsync do not check it.
        /// </summary>
        private readonly BehaviorSubject<bool> isInSafeState = new BehaviorSubject<bool>(false);
        public IObservable<bool> IsInSafeStateSequence => isInSafeState.AsObservable();
        public bool IsInSafeState => isInSafeState.Value;

        /// <summary>
        /// Under the lock it sets the flag and publishes an override that ends every pending
        /// non-stop command. It then starts a stop, which waits for this lock and is not awaited,
        /// so this method returns once the stop has been queued.
        /// </summary>
        public async Task ActivateSafeStateAsync()
        {
            using (await semaphore.LockAsync().ConfigureAwait(false))
            {
                LogInfo("Activating safe state");
                isInSafeState.OnNext(true);
                overrides.OnNext(new OverriddenOccurrence<string>("Safe state"));
                ExecuteAsync(_ => new StopCommand(), config.StopTimeout);
            }
        }

        /// <summary>
        /// The flag and the bucket are cleared only after a forced update succeeds. On failure the
        /// error is logged by UpdateAsync and rethrown wrapped with guidance, and safe state stays
        /// on.
        /// </summary>
        public async Task ResetSafeStateAsync()
        {
            try
            {
                await UpdateAsync(CancellationToken.None, true, true, false, true).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                var message = e.GetFlatMessage("\n");
                throw new Exception("Resetting safe state failed. Check the hardware and then try Disconnecting and Connecting again.\nInternal errors:\n" + message, e);
            }

            using (await semaphore.LockAsync().ConfigureAwait(false))
            {
                isInSafeState.OnNext(false);
                bucket.Reset();
            }
        }
        #endregion

        #region Observation

        /// <summary>
        /// These projections emit only when an update pushes a state, plus the current state on
        /// subscribe.
        /// </summary>
        public IObservable<bool> MovingSequence => states.Select(s => s.Summary.State.IsMoving());
        public IObservable<int> MotorStepsSequence => states.Select(s => s.Summary.Position);
        public IObservable<Length> PositionSequence => states.Select(s => s.Position);

        /// <summary>
        /// Shows the active command's target while one is active. Otherwise it shows the polled
        /// position: for example 300 when idle, 800 while a move to 800 runs, then the position
        /// again once the finally block clears the command.
        /// </summary>
        public IObservable<int> TargetMotorStepsSequence => states.CombineLatest(commands, (state, command) => command?.Target ?? state.Summary.Position);
        public IObservable<Length> TargetPositionSequence => states.CombineLatest(commands, (state, command) => command?.Target.Map(state.ConvertToLength) ?? state.Position);


        public IObservable<Length> StepLengthSequence => states.Select(s => s.StepLength);

        public IObservable<int> LimitStepsSequence => states.Select(s => s.Summary.Limit);

        public IObservable<Length> LimitPositionSequence => states.Select(s => s.Limit);

        private readonly Subject<MovementLog> movementLogs = new Subject<MovementLog>();
        public IObservable<MovementLog> MovementLogsSequence
            => movementLogs.AsObservable();

        /// <summary>
        /// Polls the device once under the lock, within UpdateTimeout linked to the caller's token.
        /// The four flags set the policy per caller: connect uses rethrow and forced refresh; the
        /// updater publishes failures, ignores its own cancellation and emits logs; import only
        /// emits logs; safe-state reset rethrows, forces refresh and emits logs.
        /// </summary>
        private async Task UpdateAsync(CancellationToken externalToken, bool rethrow, bool forceRefresh, bool swallowExternalCancellation, bool emitMovementLogs)
        {
            try
            {
                logger.Verbose("Update started");

                using (var timeoutCts = new CancellationTokenSource(config.UpdateTimeout))
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, externalToken))
                using (await semaphore.LockAsync(cts.Token).ConfigureAwait(false))
                {
                    logger.Verbose("Getting state");
                    var summary = await SendQueryAsync(Query.SummaryQuery, cts.Token).ConfigureAwait(false);
                    var resolution = await SendQueryAsync(Query.Position.ResolutionHandler.Getter, cts.Token).ConfigureAwait(false);

                    logger.Verbose("Pushing state");
                    // Summary and resolution form one State. Pushing it wakes ExecuteAsync waiters
                    // and all derived sequences.
                    states.OnNext(new State(summary, resolution));

                    logger.Verbose("Setting variables");
                    // Only the summary variables are set here; the rest update themselves below.
                    name.SetControllerSideOnly(summary.Name);


                    focus.SetControllerSideOnly(summary.Focus);

                    firstTemperatureSensor.OnNext(summary.FirstSensor);
                    secondTemperatureSensor.OnNext(summary.SecondSensor);
                    averageTemperature.OnNext(summary.AveragingSensor);

                    temperatureCompensationEnabled.SetControllerSideOnly(summary.CompensationEnabled);
                    pwm.SetControllerSideOnly(summary.Pwm);
                    pidEnabled.SetControllerSideOnly(summary.PidEnabled);
                    pidTarget.SetControllerSideOnly(summary.PidTarget);

                    var now = DateTimeOffset.UtcNow;

                    logger.Verbose("Getting logs");
                    var logs = await SendQueryAsync(Query.MovementLogsQuery, cts.Token).ConfigureAwait(false);
                    logger.Verbose("Got logs");
                    // The log window runs from the previous check to now, and its start advances
                    // even when the logs are not emitted. Empty log sets are never pushed.
                    var mov = new MovementLog(lastMovementCheckTime, logs);
                    lastMovementCheckTime = now;
                    if (emitMovementLogs)
                    {
                        if (logs.Any())
                        {
                            logger.Verbose("Pushing logs");
                            movementLogs.OnNext(mov);
                            logger.Verbose("Logs pushed");
                        }
                    }

                    // Example: with VariableDecay of 60 s and a last refresh 45 s ago, there is no
                    // refresh unless it is forced. At 65 s the variables refresh and
                    // lastVariableUpdate moves to now.
                    var refresh = forceRefresh || now - lastVariableUpdate >= config.VariableDecay;

                    logger.Verbose("Updating non-summary variables");
                    foreach (var v in nonSummaryVariables)
                    {
                        // Variables update one after another under the same lock and token, so a
                        // slow one delays the rest and counts against UpdateTimeout.
                        await v.UpdateItselfAsync(refresh, cts.Token).ConfigureAwait(false);
                    }
                    logger.Verbose("Non-summary variables updated");

                    if (refresh)
                    {
                        lastVariableUpdate = now;
                    }

                    logger.Verbose($"Update ended with {summary}");
                }
            }
            catch when (externalToken.IsCancellationRequested && swallowExternalCancellation)
            {
                // Reached only when the caller's token is cancelled and swallowing was requested.
                // A timeout from UpdateTimeout alone falls through to the general handler.
                logger.Verbose("Update cancelled by the external token (not during connect).");
            }
            catch (Exception e)
            {
                // Rethrown for connect and safe-state reset. Otherwise the failure is published on
                // errors, where it counts toward the bucket and ends pending command waits.
                var message = "Update failed: " + e.GetFlatFullInfo("\n");
                LogError(message);
                if (rethrow)
                {
                    throw;
                }
                errors.OnNext(new ErrorOccurrence(message, true));
            }
        }

        #endregion


        /// <summary>
        /// Step length and limit are not variables. They are exported from State through the
        /// selectors and imported through their query handlers.
        /// </summary>
        private readonly IReadOnlyList<ISpecialVariableHandler> specialHandlers = new ISpecialVariableHandler[] {
            new SpecialVariableHandler<Length>(Query.Position.ResolutionHandler, s => s.StepLength),
            new SpecialVariableHandler<int>(Query.Position.LimitHandler, s => s.Summary.Limit)
        };


        /// <summary>
        /// The sensor subjects hold null until the first update reports readings.
        /// </summary>
        private readonly BehaviorSubject<Temperature?> firstTemperatureSensor = new BehaviorSubject<Temperature?>(null);
        public IObservable<Temperature?> FirstTemperatureSensorSequence
            => firstTemperatureSensor.AsObservable();

        private readonly BehaviorSubject<Temperature?> secondTemperatureSensor = new BehaviorSubject<Temperature?>(null);
        public IObservable<Temperature?> SecondTemperatureSensorSequence
            => secondTemperatureSensor.AsObservable();

        private readonly BehaviorSubject<Temperature?> averageTemperature = new BehaviorSubject<Temperature?>(null);
        public IObservable<Temperature?> AverageTemperatureSequence => averageTemperature.AsObservable();
        


        #region Variables

        /// <summary>
        /// MinValue forces a refresh on the first update. The movement window starts when the
        /// controller is constructed.
        /// </summary>
        private DateTimeOffset lastVariableUpdate = DateTimeOffset.MinValue;
        private DateTimeOffset lastMovementCheckTime = DateTimeOffset.UtcNow;

        private readonly IReadOnlyCollection<IVariable> nonSummaryVariables;
        private readonly IReadOnlyDictionary<string, IVariable> exportingVariables;


        /// <summary>
        /// Each variable is exposed only through the interface, keeping the concrete
        /// FocuserVariable private.
        /// </summary>
        IFocuserVariable<IlluminationLevel> ISteelDriveController.IlluminationLevel => illuminationLevel;
        private readonly FocuserVariable<IlluminationLevel> illuminationLevel;

        IFocuserVariable<TemperatureSource> ISteelDriveController.TemperatureCompensationSource => temperatureCompensationSource;
        private readonly FocuserVariable<TemperatureSource> temperatureCompensationSource;

        IFocuserVariable<bool> ISteelDriveController.TemperatureCompensationEnabled => temperatureCompensationEnabled;
        private readonly FocuserVariable<bool> temperatureCompensationEnabled;

        IFocuserVariable<bool> ISteelDriveController.TemperatureCompensationPaused => temperatureCompensationPaused;
        private readonly FocuserVariable<bool> temperatureCompensationPaused;

        IFocuserVariable<TimeSpan> ISteelDriveController.TemperatureCompensationPeriod => temperatureCompensationPeriod;
        private readonly FocuserVariable<TimeSpan> temperatureCompensationPeriod;

        IFocuserVariable<double> ISteelDriveController.TemperatureCompensationFactor => temperatureCompensationFactor;
        private readonly FocuserVariable<double> temperatureCompensationFactor;


        IFocuserVariable<Temperature> ISteelDriveController.TemperatureCompensationDelta => temperatureCompensationDelta;
        private readonly FocuserVariable<Temperature> temperatureCompensationDelta;

        IFocuserVariable<string> ISteelDriveController.Name => name;
        private readonly FocuserVariable<string> name;

        IFocuserVariable<bool> ISteelDriveController.UseEndstop => useEndstop;
        private readonly FocuserVariable<bool> useEndstop;

        IFocuserVariable<Temperature> ISteelDriveController.FirstSensorOffset => firstSensorOffset;
        private readonly FocuserVariable<Temperature> firstSensorOffset;

        IFocuserVariable<Temperature> ISteelDriveController.SecondSensorOffset => secondSensorOffset;
        private readonly FocuserVariable<Temperature> secondSensorOffset;

        IFocuserVariable<TemperatureSource> ISteelDriveController.PidSource => pidSource;
        private readonly FocuserVariable<TemperatureSource> pidSource;

        IFocuserVariable<bool> ISteelDriveController.PidEnabled => pidEnabled;
        private readonly FocuserVariable<bool> pidEnabled;


        IFocuserVariable<Temperature> ISteelDriveController.PidTarget => pidTarget;
        private readonly FocuserVariable<Temperature> pidTarget;

        IFocuserVariable<PwmLevel> ISteelDriveController.Pwm => pwm;
        private readonly FocuserVariable<PwmLevel> pwm;

        IFocuserVariable<PotentiometerSetting> ISteelDriveController.MoveCurrent => moveCurrent;
        private readonly FocuserVariable<PotentiometerSetting> moveCurrent;

        IFocuserVariable<PotentiometerSetting> ISteelDriveController.HoldCurrent => holdCurrent;
        private readonly FocuserVariable<PotentiometerSetting> holdCurrent;

        IFocuserVariable<PotentiometerSetting> ISteelDriveController.Rcx => rcx;
        private readonly FocuserVariable<PotentiometerSetting> rcx;

        IFocuserVariable<Microstepping> ISteelDriveController.Microstepping => microstepping;
        private readonly FocuserVariable<Microstepping> microstepping;

        IFocuserVariable<int> ISteelDriveController.JogSteps => jogSteps;
        private readonly FocuserVariable<int> jogSteps;

        IFocuserVariable<int> ISteelDriveController.SingleSteps => singleSteps;
        private readonly FocuserVariable<int> singleSteps;

        IFocuserVariable<int> ISteelDriveController.Focus => focus;
        private readonly FocuserVariable<int> focus;

        IFocuserVariable<bool> ISteelDriveController.UpDownKeysFlipped => upDownKeysFlipped;
        private readonly FocuserVariable<bool> upDownKeysFlipped;

        IFocuserVariable<TemperatureSensor> ISteelDriveController.AmbientSensor => ambientSensor;
        private readonly FocuserVariable<TemperatureSensor> ambientSensor;

        IFocuserVariable<bool> ISteelDriveController.AutoDewEnabled => autoDewEnabled;
        private readonly FocuserVariable<bool> autoDewEnabled;

        IFocuserVariable<Temperature> ISteelDriveController.PidDewOffset => pidDewOffset;
        private readonly FocuserVariable<Temperature> pidDewOffset;

        #endregion

        #region Current state 
        /// <summary>
        /// Starts with default(State), which ExecuteAsync skips with Skip(1). Every projection and
        /// heartbeat replays the current state on subscribe.
        /// </summary>
        private readonly BehaviorSubject<State> states = new BehaviorSubject<State>(default(State));
        #endregion
    }
}
