/*
 * Pushes a focuser device's observable values into view-model properties, saves periodic settings
 * snapshots, and wraps device commands with status messages. BindToFocuserChanges fills the option
 * lists and returns a single CompositeDisposable that holds one subscription per device sequence,
 * and each handler runs on the dispatcher before it assigns a property.
 * BindToSettingSnapshotChanges writes each snapshot from the auto-export sequence into Settings
 * and saves it. The ExecuteFocuserCommandAsync overloads run an action against the selected
 * focuser and publish start, completion or failure messages through the EventAggregator resolved
 * from services. Both bind methods read this.selected.Plugin.Focuser with no null check, so a
 * plugin with a focuser must be selected before either is called.
 */
namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using global::Dranetra.Data;
    using global::Dranetra.Devices;
    using FirstFloor.ModernUI.Presentation;
    using Infrastructure.Notifications;
    using Managers;
    using Microsoft.Extensions.DependencyInjection;
    using ReactiveUI;
    using Dordetec.Dranetra.Devices.RalreRix.Data;
    using Dordetec.Dranetra.Devices.ControlPatterns;

    public partial class FocuserViewModel : ReactiveObject, IDisposable
    {
        public ReactiveCommand<Unit, Unit> ChangeTemperatureCompensationPeriod { get; private set; }

        public ReactiveCommand<Unit, Unit> ChangeTemperatureCompensationFactor { get; private set; }

        public ReactiveCommand<Unit, Unit> ChangeTemperatureCompensationDelta { get; private set; }

        public ReactiveCommand<Unit, Unit> ChangeIlluminationLevel { get; private set; }

        public ReactiveCommand<Unit, Unit> ToggleUseEndstop { get; private set; }

        public ReactiveCommand<Unit, Unit> PerformZeroing { get; private set; }

        public ReactiveCommand<Unit, Unit> ChangeFocus { get; private set; }

        public ReactiveCommand<Unit, Unit> ChangeJogSteps { get; private set; }

        public ReactiveCommand<Unit, Unit> ChangeSingleSteps { get; private set; }

        public ReactiveCommand<Unit, Unit> ChangeUpDownKeysFlipped { get; private set; }

        public ReactiveCommand<Unit, Unit> Reset { get; private set; }

        public ReactiveCommand<Unit, Unit> ResetSafeState { get; private set; }

        /// <summary>
        /// Stays null until BindToFocuserChanges runs, so bindings made before then see no
        /// microstepping choices.
        /// </summary>
        public IReadOnlyList<int> AllowedMicrosteppingValues { get; private set; }

        /// <summary>
        /// This list and the compensation-source list are built from the same enum, but each is a
        /// separate List instance, so changing one leaves the other as it was.
        /// </summary>
        public List<TemperatureSource> AllowedTemperatureSourceValues { get; private set; }

        public List<TemperatureSensor> AllowedTemperatureSensorValues { get; private set; }

        public List<TemperatureSource> AllowedTemperatureCompensationSourceValues { get; private set; }

        /// <summary>
        /// The bool overload does the actual release, and SuppressFinalize tells the runtime not to
        /// finalize this object afterwards.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The caller owns the returned subscription, and disposing it stops further saves. The
        /// focuser and a five-second TimeSpan go straight to GenerateAutoExportSequence, and the
        /// snapshots it emits are handled on the dispatcher thread.
        /// </summary>
        private IDisposable BindToSettingSnapshotChanges()
        {
            return AutoExport.GenerateAutoExportSequence(this.selected.Plugin.Focuser, TimeSpan.FromSeconds(5))
                .ObserveOnDispatcher()
                .Subscribe(
                    snapshot =>
                        {
                            // Each snapshot replaces the stored dump, so only the latest one is
                            // kept, and the settings are saved with it. A notice is published
                            // every time.
                            Settings.VariablesDump = snapshot;
                            // Settings is saved before the notice is published, so an exception
                            // from SaveConfig ends the handler before any message is sent.
                            SettingsManager.SaveConfig(Settings, true, this.services.GetService<EventAggregator>());
                            this.services.GetService<EventAggregator>()
                                .Publish(new Message("Focuser variables persisted", MessageLevels.Info));
                        });
        }

        /// <summary>
        /// The option lists are assigned before any subscription starts, so they are already filled
        /// when the first device value arrives. Disposing the returned CompositeDisposable removes
        /// every subscription at once.
        /// </summary>
        private CompositeDisposable BindToFocuserChanges()
        {
            ISteelDriveController focuser = this.selected.Plugin.Focuser;
            this.AllowedMicrosteppingValues = Dordetec.Dranetra.Devices.RalreRix.Data.Microstepping.AllowedValues;
            this.AllowedTemperatureSourceValues = Enum.GetValues(typeof(TemperatureSource))
                .Cast<TemperatureSource>()
                .ToList();
            this.AllowedTemperatureSensorValues = Enum.GetValues(typeof(TemperatureSensor))
                .Cast<TemperatureSensor>()
                .ToList();
            this.AllowedTemperatureCompensationSourceValues = Enum.GetValues(typeof(TemperatureSource))
                .Cast<TemperatureSource>()
                .ToList();
            // Every sequence goes through ObserveOnDispatcher, so each property setter runs on the
            // UI thread. Quantities are unwrapped when assigned: positions become Millimeters,
            // temperatures CelsiusDegrees, currents and microstepping Value, and PWM Percent. Each
            // sensor sequence is subscribed twice. One branch drops empty readings and sets the
            // temperature, and the other maps every reading to a HasValue flag. When a sensor
            // stops reporting, its flag turns false but its temperature property keeps the last
            // reading.
            return new CompositeDisposable(
                focuser.ConnectionStateSequence.ObserveOnDispatcher()
                    .Subscribe(
                        connState =>
                            {
                                // The raw state is stored as it arrives. IsConnected is true only
                                // for Connected, so every other state, such as a connecting state,
                                // gives false.
                                this.ConnectionState = connState;
                                this.IsConnected = connState == ConnectionState.Connected;
                            }),
                focuser.TargetPositionSequence.ObserveOnDispatcher()
                    .Subscribe(targetPos => { this.TargetPosition = targetPos.Millimeters; }),
                focuser.TargetMotorStepsSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.TargetMotorSteps = x; }),
                focuser.PositionSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.Position = x.Millimeters; }),
                focuser.MotorStepsSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.MotorSteps = x; }),
                focuser.MovingSequence.ObserveOnDispatcher()
                    .Subscribe(
                        x =>
                            {
                                // IsMoving and IsNotMoving are always set together from the same
                                // value, so they stay complements for bindings that need the
                                // inverse.
                                this.IsMoving = x;
                                this.IsNotMoving = !x;
                            }),
                focuser.StepLengthSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.StepLength = x; }),
                focuser.FirstTemperatureSensorSequence.Where(x => x.HasValue).Select(x => x.Value)
                    .ObserveOnDispatcher()
                    .Subscribe(x => { this.FirstSensorTemperature = x.CelsiusDegrees; }),
                focuser.FirstTemperatureSensorSequence.Select(x => x.HasValue)
                    .ObserveOnDispatcher()
                    .Subscribe(x => { this.HasFirstSensorTemperature = x; }),
                focuser.SecondTemperatureSensorSequence.Where(x => x.HasValue).Select(x => x.Value)
                    .ObserveOnDispatcher()
                    .Subscribe(x => { this.SecondSensorTemperature = x.CelsiusDegrees; }),
                focuser.SecondTemperatureSensorSequence.Select(x => x.HasValue)
                    .ObserveOnDispatcher()
                    .Subscribe(x => { this.HasSecondSensorTemperature = x; }),
                focuser.AverageTemperatureSequence.Where(x => x.HasValue).Select(x => x.Value)
                    .ObserveOnDispatcher()
                    .Subscribe(x => { this.AverageSensorTemperature = x.CelsiusDegrees; }),
                focuser.AverageTemperatureSequence.Select(x => x.HasValue)
                    .ObserveOnDispatcher()
                    .Subscribe(x => { this.HasAverageSensorTemperature = x; }),
                focuser.IsInSafeStateSequence.ObserveOnDispatcher().Subscribe(x => { this.IsInSafeState = x; }),
                focuser.LimitPositionSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.MaximumPosition = x.Millimeters; }),
                focuser.LimitStepsSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.MaximumPositionInSteps = x; }),
                focuser.HoldCurrent.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.HoldCurrent = x.Value; }),
                focuser.MoveCurrent.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.MoveCurrent = x.Value; }),
                focuser.Microstepping.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.Microstepping = x.Value; }),
                focuser.PidEnabled.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.PidEnabled = x; }),
                focuser.PidSource.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.PidSource = x; }),
                focuser.PidTarget.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.PidTarget = x.CelsiusDegrees; }),
                focuser.Pwm.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.Pwm = x.Percent; }),
                focuser.TemperatureCompensationSource.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.TemperatureCompensationSource = x; }),
                focuser.TemperatureCompensationEnabled.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.TemperatureCompensationEnabled = x; }),
                focuser.TemperatureCompensationPaused.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.TemperatureCompensationPaused = x; }),
                focuser.TemperatureCompensationFactor.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.TemperatureCompensationFactor = x; }),
                focuser.TemperatureCompensationPeriod.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.TemperatureCompensationPeriod = x; }),
                focuser.TemperatureCompensationDelta.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.TemperatureCompensationDelta = x; }),
                focuser.IlluminationLevel.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.IlluminationLevel = x; }),
                focuser.UpDownKeysFlipped.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.UpDownKeysFlipped = x; }),
                focuser.UseEndstop.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.UseEndstop = x; }),
                focuser.Focus.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.Focus = x; }),
                focuser.SingleSteps.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.SingleSteps = x; }),
                focuser.JogSteps.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.JogSteps = x; }),
                focuser.AmbientSensor.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.AmbientSensor = x; }),
                focuser.AutoDewEnabled.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.AutoDewEnabled = x; }),
                focuser.PidDewOffset.ValueSequence.ObserveOnDispatcher()
                    .Subscribe(x => { this.PidDewOffset = x.CelsiusDegrees; }));
        }

        /// <summary>
        /// The focuser is looked up on each call rather than cached, so the current selection is
        /// used. If Plugin or its Focuser is null, an Info message is published and the action
        /// never runs. With swallows left at true, every failure is only reported and the task
        /// completes normally. With false, the exception is rethrown after its message is
        /// published.
        /// </summary>
        public async Task ExecuteFocuserCommandAsync(
            Func<ISteelDriveController, Task> action,
            string name,
            bool swallows = true)
        {
            // The aggregator is resolved outside the try block so that both catch blocks can
            // publish with it.
            var eventAggregator = this.services.GetService<EventAggregator>();
            try
            {
                var focuser = this.selected.Plugin?.Focuser;
                if (focuser == null)
                {
                    eventAggregator.Publish(
                        new Message(
                            $"Cannot execute command because there is no registered focuser",
                            MessageLevels.Info));
                    return;
                }

                eventAggregator.Publish(new Message($"Starting {name}", MessageLevels.Info));
                // ConfigureAwait(false) means the completion message and any catch block may run
                // on a thread-pool thread rather than the dispatcher.
                await action(focuser).ConfigureAwait(false);
                eventAggregator.Publish(new Message($"{name} completed", MessageLevels.Info));
            }
            catch (OccurrenceException e)
            {
                // An override occurrence is reported as Info instead of Warning, and the text uses
                // e.Occurrence rather than the exception message.
                var level = e.IsOverride ? MessageLevels.Info : MessageLevels.Warning;
                eventAggregator.Publish(new Message($"{name} failed: {e.Occurrence}", level));
                if (!swallows)
                {
                    // The bare throw rethrows the exception with its stack trace intact.
                    throw;
                }
            }
            catch (Exception e)
            {
                // Any other exception is reported as an Error with its Message.
                eventAggregator.Publish(new Message($"{name} failed: {e.Message}", MessageLevels.Error));
                if (!swallows)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Follows the same flow as the non-generic overload. When no focuser is found, or a
        /// failure is swallowed, it returns default(T), so for Task&lt;int&gt; a swallowed failure
        /// and a real result of 0 both give 0.
        /// </summary>
        public async Task<T> ExecuteFocuserCommandAsync<T>(
            Func<ISteelDriveController, Task<T>> action,
            string name,
            bool swallows = true)
        {
            var eventAggregator = this.services.GetService<EventAggregator>();
            try
            {
                var focuser = this.selected.Plugin?.Focuser;
                if (focuser == null)
                {
                    eventAggregator.Publish(
                        new Message(
                            $"Cannot execute command because there is no registered focuser",
                            MessageLevels.Info));
                    return default(T);
                }

                eventAggregator.Publish(new Message($"Starting {name}", MessageLevels.Info));
                var result = await action(focuser).ConfigureAwait(false);
                eventAggregator.Publish(new Message($"{name} completed", MessageLevels.Info));
                return result;
            }
            catch (OccurrenceException e)
            {
                var level = e.IsOverride ? MessageLevels.Info : MessageLevels.Warning;
                eventAggregator.Publish(new Message($"{name} failed: {e.Occurrence}", level));
                if (!swallows)
                {
                    throw;
                }

                // Only reached when swallows is true, because otherwise the throw above leaves
                // first.
                return default(T);
            }
            catch (Exception e)
            {
                eventAggregator.Publish(new Message($"{name} failed: {e.Message}", MessageLevels.Error));
                if (!swallows)
                {
                    throw;
                }

                return default(T);
            }
        }

        /// <summary>
        /// Merges two streams: the change sequences of the individual elements and the
        /// CollectionChanged events of the collection itself. Both are emitted as
        /// EventPattern&lt;EventArgs&gt;.
        /// </summary>
        private static IObservable<EventPattern<EventArgs>> GetCollectionElementsChangesSequence<T>(
            ObservableCollection<T> collection)
        {
            // Publish().RefCount() lets the two branches below share one CollectionChanged
            // handler. The handler is attached when the first subscriber arrives and detached when
            // the last one disposes.
            var collectionChanges = Observable.FromEventPattern<NotifyCollectionChangedEventArgs>(
                    collection,
                    "CollectionChanged")
                .Publish()
                .RefCount();
            // StartWith watches the elements already present at subscription time. On each
            // collection change, Switch disposes the previous merge of per-element sequences and
            // subscribes to the new set. For example, adding a fourth item to three drops the
            // three old inner subscriptions and creates four new ones. The second branch passes
            // the raw change events through UpcastEventArgs so both merged streams have the same
            // element type.
            return Observable.Merge(
                collectionChanges.Select(_ => collection)
                    .StartWith(collection)
                    .Select(c => Observable.Merge(c.Select(GetChildrenChangeSequence<T>)))
                    .Switch(),
                collectionChanges.Select(UpcastEventArgs<NotifyCollectionChangedEventArgs>));
        }
    }
}
