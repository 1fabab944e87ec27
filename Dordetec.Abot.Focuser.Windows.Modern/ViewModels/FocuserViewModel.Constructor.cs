/*
 * Connects the focuser view model's commands to the work they do. Each command is built with an
 * empty body and an enabling condition. That condition comes from the connection state, the motion
 * state, the safe state or a range check on a value the user typed. The real work is added by
 * dispatcher-side subscriptions. They call device operations through ExecuteFocuserCommandAsync or
 * helper methods, then refresh the view with TryUpdateStates. All subscriptions are collected in
 * commandDisposable, so disposing it ends them together. Assigning Settings runs ConfigToDevice,
 * which swaps the active plugin and, when the settings hold a variables dump, pushes it to the
 * device by connecting, importing and disconnecting in that order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using PluginContracts;
using ReactiveUI;
using Dordetec.Abot.Focuser.Windows.Modern.Managers;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Newtonsoft.Json;
using System.Reactive.Disposables;
using System.Windows.Threading;
using OxyPlot.Series;
using OxyPlot;
using Xceed.Wpf.Toolkit;
using global::Dranetra.Devices;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    public partial class FocuserViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// These view, step and bookmark commands keep their initializers, so they are always
        /// executable. The constructor does not replace them; it only subscribes to them, so their
        /// behaviour lives in the subscriptions below.
        /// </summary>
        public ReactiveCommand<Unit, Unit> FullView { get; private set; } = ReactiveCommand.Create(() => { });
        public ReactiveCommand<Unit, Unit> CompactView { get; private set; } = ReactiveCommand.Create(() => { });

        public ReactiveCommand<Unit, Unit> BookmarkDialog { get; private set; } = ReactiveCommand.Create(() => { });

        public ReactiveCommand<Unit, Unit> StepUp { get; private set; } = ReactiveCommand.Create(() => { });
        public ReactiveCommand<Unit, Unit> StepDown { get; private set; } = ReactiveCommand.Create(() => { });
        public ReactiveCommand<Unit, Unit> ChangeToSteps { get; private set; } = ReactiveCommand.Create(() => { });
        public ReactiveCommand<Unit, Unit> ChangeToMM { get; private set; } = ReactiveCommand.Create(() => { });

        public ReactiveCommand<Unit, Unit> AddBookmark { get; private set; } = ReactiveCommand.Create(() => { });

        Dictionary<string, UserControl> userControls = new Dictionary<string, UserControl>();

        /// <summary>
        /// Builds every device command with its enabling condition first, then subscribes handlers
        /// to those commands. The handlers can only be attached once the commands exist. The
        /// constructor ends by setting default position and temperature limits.
        /// </summary>
        public FocuserViewModel(SelectedPlugin plugin, IServiceProvider services)
        {

            this.selected = plugin;
            this.services = services;

            // ObservableForProperty emits only on later changes, not the current value.
            // StartWith(false) seeds the stream, so every command gated on it starts disabled
            // until IsConnected first changes.
            var stateChange = this.ObservableForProperty(vm => vm.IsConnected).Value()
                                                                               .StartWith(false);

            // Carries the IsInSafeState value unchanged. ResetSafeState is therefore executable
            // only while IsInSafeState is true, and disabled at start.
            var isNotInSafeStateChange = this.ObservableForProperty(vm => vm.IsInSafeState).Value()
                                                                                           .StartWith(false);

            // Seeded with false like the connection stream, so Stop is disabled and MoveTo depends
            // only on the connection until IsMoving first changes.
            var isMovingChange = this.ObservableForProperty(vm => vm.IsMoving).Value()
                                     .StartWith(false);

            var makingStepChange = this.ObservableForProperty(vm => vm.MakingStep).Value().StartWith(false);

            // Connect and Disconnect use opposite readings of the same stream. At most one of them
            // is enabled at a time, and only Connect is enabled at start.
            Connect = ReactiveCommand.Create(() => { }, stateChange.Select(val => !val));
            Disconnect = ReactiveCommand.Create(() => { }, stateChange);
            Calibrate = ReactiveCommand.Create(() => { }, stateChange);
            // While connected, exactly one of MoveTo and Stop is enabled: MoveTo when idle, Stop
            // when moving. CombineLatest needs a value from both streams, which the StartWith
            // seeds supply at once.
            MoveTo = ReactiveCommand.Create(() => { }, stateChange.CombineLatest(isMovingChange, (_isconnected, _ismoving) => _isconnected && !_ismoving));
            Stop = ReactiveCommand.Create(() => { }, stateChange.CombineLatest(isMovingChange, (_isconnected, _ismoving) => _isconnected && _ismoving));
            // WhenAnyValue also emits the current value, so these range checks apply from the
            // first moment. The range is 0 to 127 inclusive: 127 enables the command, 128 disables
            // it. It does not depend on the connection.
            ChangeHoldCurrent = ReactiveCommand.Create(() => { }, this.WhenAnyValue(x => x.UserHoldCurrent).Select(x => x >= 0 && x <= 127));
            ChangeMoveCurrent = ReactiveCommand.Create(() => { }, this.WhenAnyValue(x => x.UserMoveCurrent).Select(x => x >= 0 && x <= 127));
            ChangeMicrostepping = ReactiveCommand.Create(() => { }, stateChange);
            TogglePid = ReactiveCommand.Create(() => { }, stateChange);
            ChangePidSource = ReactiveCommand.Create(() => { }, stateChange);
            ChangePidTarget = ReactiveCommand.Create(() => { }, stateChange);
            // PWM is accepted only from 0 to 100 inclusive; a value of 101 disables ChangePwm.
            ChangePwm = ReactiveCommand.Create(() => { }, this.WhenAnyValue(x => x.UserPwm).Select(x => x >= 0 && x <= 100));
            ToggleTemperatureCompensationEnabled = ReactiveCommand.Create(() => { }, stateChange);
            EnableTemperatureCompensation = ReactiveCommand.Create(() => { }, stateChange);
            DisableTemperatureCompensation = ReactiveCommand.Create(() => { }, stateChange);
            ToggleTemperatureCompensationPaused = ReactiveCommand.Create(() => { }, stateChange);
            PauseTemperatureCompensation = ReactiveCommand.Create(() => { }, stateChange);
            UnpauseTemperatureCompensation = ReactiveCommand.Create(() => { }, stateChange);
            ToggleAutoDewEnabled = ReactiveCommand.Create(() => { }, stateChange);
            ChangePidDewOffset = ReactiveCommand.Create(() => { }, stateChange);
            ChangeAmbientSensor = ReactiveCommand.Create(() => { }, stateChange);
            ChangeTemperatureCompensationSource = ReactiveCommand.Create(() => { }, stateChange);
            // A period of exactly zero or a negative span disables the command; any positive span,
            // even a fraction of a second, enables it.
            ChangeTemperatureCompensationPeriod = ReactiveCommand.Create(() => { }, this.WhenAnyValue(x => x.UserTemperatureCompensationPeriod).Select(x => x > TimeSpan.Zero));
            // Created with no condition, so this command is executable at any time, even while
            // disconnected.
            ChangeTemperatureCompensationFactor = ReactiveCommand.Create(() => { });
            // The delta must be greater than zero.
            ChangeTemperatureCompensationDelta = ReactiveCommand.Create(() => { }, this.WhenAnyValue(x => x.UserTemperatureCompensationDelta).Select(x => x > 0));
            // The illumination level must be 0 to 100 inclusive for the command to run.
            ChangeIlluminationLevel = ReactiveCommand.Create(() => { }, this.WhenAnyValue(x => x.UserIlluminationLevel).Select(x => x >= 0 && x <= 100));
            ToggleUseEndstop = ReactiveCommand.Create(() => { }, stateChange);
            PerformZeroing = ReactiveCommand.Create(() => { }, stateChange);
            Import = ReactiveCommand.Create(() => { }, stateChange);
            Export = ReactiveCommand.Create(() => { }, stateChange);
            ChangeFocus = ReactiveCommand.Create(() => { }, stateChange);
            // Jog and single step counts must be at least 1; zero or negative counts disable these
            // commands regardless of connection.
            ChangeJogSteps = ReactiveCommand.Create(() => { }, this.WhenAnyValue(x => x.UserJogSteps).Select(x => x >= 1));
            ChangeSingleSteps = ReactiveCommand.Create(() => { }, this.WhenAnyValue(x => x.UserSingleSteps).Select(x => x >= 1));
            ChangeUpDownKeysFlipped = ReactiveCommand.Create(() => { }, stateChange);

            Reset = ReactiveCommand.Create(() => { }, stateChange);
            // Gated by the safe-state stream instead of the connection stream, so it is enabled
            // only while IsInSafeState is true.
            ResetSafeState = ReactiveCommand.Create(() => { }, isNotInSafeStateChange);

            // Holds every subscription made here, so one disposal detaches all command handlers
            // and the Settings and Position observers.
            commandDisposable = new CompositeDisposable(
                this.ObservableForProperty(vm => vm.Settings).Value().StartWith((Settings)null).Subscribe(async _ =>
                {
                    // Skips the null seed from StartWith, so configuration runs only for real
                    // Settings values assigned after construction.
                    if (_ == null) return;
                    try
                    {
                        // Any failure while swapping or configuring the plugin is reported through
                        // ConnectResponse and a message box. It is not rethrown.
                        await ConfigToDevice();
                    }
                    catch (Exception e)
                    {
                        // ConnectResponse receives the exception text so the view shows the last
                        // error as well as the dialog.
                        ConnectResponse = e.Message;
                        ModernDialog.ShowMessage(e.Message, "Set Settings Result", MessageBoxButton.OK);
                    }
                }),
                Connect.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // PerformConnect binds the streams, imports a variables dump in the
                        // settings and starts the snapshot and movement log.
                        await PerformConnect();
                    }
                    catch (Exception e)
                    {
                        ConnectResponse = e.Message;
                        ModernDialog.ShowMessage(e.Message, "Error Connect", MessageBoxButton.OK);

                    };
                    // The state refresh runs after the try block, so the view updates whether the
                    // connect succeeded or failed.
                    await TryUpdateStates();
                }),
                Disconnect.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        await PerformDisconnect();
                    }
                    catch (Exception e)
                    {
                        ConnectResponse = e.Message;
                        ModernDialog.ShowMessage(e.Message, "Error Disonnect", MessageBoxButton.OK);

                    };
                    // Runs even after a failed disconnect, so the displayed connection state comes
                    // from the refresh, not from the attempted action.
                    await TryUpdateStates();
                }),
                ResetSafeState.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // The reset goes through the shared command helper. Failures are shown in
                        // a dialog, and the states are refreshed afterwards either way.
                        await ExecuteFocuserCommandAsync((f) => f.ResetSafeStateAsync(), nameof(ResetSafeState));
                    }
                    catch (Exception e)
                    {
                        ConnectResponse = e.Message;
                        ModernDialog.ShowMessage(e.Message, "Error reset save state!", MessageBoxButton.OK);

                    };
                    await TryUpdateStates();
                }),
                MoveTo.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // Errors from the move are shown to the user. TryUpdateStates then reloads
                        // the position and moving state either way.
                        await PerformMoveToAsync();
                    }
                    catch (Exception e)
                    {
                        ConnectResponse = e.Message;
                        ModernDialog.ShowMessage(e.Message, "Error while move", MessageBoxButton.OK);

                    }
                    await TryUpdateStates();
                }),
                StepUp.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    // MakingStep keeps a second StepUp or StepDown from starting while one step
                    // is running; the later command returns at once.
                    if (MakingStep)
                    {
                        return;
                    }
                    MakingStep = true;
                    try
                    {
                        // With keys not flipped, dir is Down, so StepUp passes -SingleSteps. For
                        // example, SingleSteps 10 sends -10. With flipped keys it sends +10.
                        var dir = Settings.IsUpDownKeysFlipped() ? StepDirection.Up : StepDirection.Down;
                        // One step of SingleSteps per run; the view's repeat button runs the
                        // command again while it is held, and the pause paces the steps.
                        await ExecuteFocuserCommandAsync((f) => f.AdjustPositionAsync(dir == StepDirection.Up ? SingleSteps : -SingleSteps), nameof(StepUp));
                        // The delay runs only after a successful step. If AdjustPositionAsync
                        // throws, control jumps straight to the catch and the pause is skipped.
                        await Task.Delay(Settings.DelayBeforeHoopStepsInMillis());
                    }
                    catch
                    {

                    };
                    // MakingStep is cleared outside the try, so a failed step or delay still
                    // releases the guard for the next press.
                    MakingStep = false;
                    await TryUpdateStates();
                }),
                StepDown.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    // Shares the MakingStep guard with StepUp, so only one step of either
                    // direction runs at a time.
                    if (MakingStep)
                    {
                        return;
                    }
                    MakingStep = true;
                    try
                    {
                        // StepDown uses the opposite mapping of StepUp. Not flipped gives dir Up
                        // and +SingleSteps, flipped gives -SingleSteps, so the two commands always
                        // move in opposite directions.
                        var dir = Settings.IsUpDownKeysFlipped() ? StepDirection.Down : StepDirection.Up;
                        await ExecuteFocuserCommandAsync((f) => f.AdjustPositionAsync(dir == StepDirection.Up ? SingleSteps : -SingleSteps), nameof(StepUp));
                        await Task.Delay(Settings.DelayBeforeHoopStepsInMillis());
                    }
                    catch
                    {

                    };
                    // Cleared after the empty catch for the same reason as in StepUp: an exception
                    // must not leave stepping blocked.
                    MakingStep = false;
                    await TryUpdateStates();
                }),
                Stop.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // Exceptions from stopping are swallowed without any message, and the
                        // refresh below still reports the actual moving state.
                        await PerformStopAsync();
                    }
                    catch
                    {

                    };
                    await TryUpdateStates();
                }),
                CompactView.ObserveOnDispatcher().Subscribe(_ =>
                {
                    // The overlay is built only when the view's content holds a Panel; otherwise
                    // the command does nothing visible.
                    if ((Content as ContentControl).Content is Panel p)
                    {
                        // A dark backdrop is added under the dialog and fades from opaque to half
                        // transparent over 128 ms to dim the view behind it.
                        var border = new Border() { Background = new SolidColorBrush(Color.FromRgb(32, 32, 32)), };
                        border.BeginAnimation(Border.OpacityProperty, new DoubleAnimation() { From = 1, To = 0.5, Duration = TimeSpan.FromMilliseconds(128) });
                        p.Children.Add(border);

                        // The bookmark dialog is wrapped in a panel stack with its title hidden,
                        // so only the dialog body shows.
                        var bookmarkDialog = new BookmarkDialog();
                        var mops = new ModernPanelStack();
                        mops.Add(new ModernPanelChild() { TitleVisibility = Visibility.Collapsed, Element = bookmarkDialog });
                        p.Children.Add(mops);
                        // Spanning two rows lets the stack cover both rows when the host panel is
                        // a Grid. It is placed at the bottom centre and fades in over 256 ms.
                        Grid.SetRowSpan(mops, 2);
                        mops.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                        mops.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        mops.BeginAnimation(Border.OpacityProperty, new DoubleAnimation() { From = 0, To = 1, Duration = TimeSpan.FromMilliseconds(256) });
                        // Each open adds a BookmarkDialog subscription that ends with the close of
                        // its own overlay.
                        this.BookmarkDialog.Take(1).Subscribe(__ =>
                        {
                            // One animation object drives both the backdrop and the stack, so they
                            // fade out together over 256 ms.
                            var ani = new DoubleAnimation() { From = 1, To = 0, Duration = TimeSpan.FromMilliseconds(256) };
                            ani.Completed += new EventHandler((___, ____) =>
                            {
                                // Removal waits for the Completed event, so the overlay stays
                                // visible until the fade has finished. Both elements are then
                                // taken out of the panel.
                                p.Children.Remove(border);
                                p.Children.Remove(mops);
                            });
                            border.BeginAnimation(Border.OpacityProperty, ani);
                            mops.BeginAnimation(Border.OpacityProperty, ani);
                        });
                    }
                }),
                FullView.ObserveOnDispatcher().Subscribe(_ =>
                {
                    // Builds the full view overlay only when the content holds a Panel, using the
                    // same dim backdrop and fade timings as the compact view.
                    if ((Content as ContentControl).Content is Panel p)
                    {
                        var border = new Border() { Background = new SolidColorBrush(Color.FromRgb(32, 32, 32)), };
                        border.BeginAnimation(Border.OpacityProperty, new DoubleAnimation() { From = 1, To = 0.5, Duration = TimeSpan.FromMilliseconds(128) });
                        p.Children.Add(border);

                        // The full view stacks two titled pages, settings and monitoring, whose
                        // titles come from LocalizationManager.
                        var settingsDialog = new SettingsDialog();
                        var monitoringDialog = new MonitoringDialog();
                        var mops = new ModernPanelStack();
                        mops.Add(new ModernPanelChild() { Title = LocalizationManager.GetString("settings"), Element = settingsDialog });
                        mops.Add(new ModernPanelChild() { Title = LocalizationManager.GetString("monitoring"), Element = monitoringDialog });
                        p.Children.Add(mops);
                        // Unlike the bookmark overlay, no alignment is set here, so the stack uses
                        // its own default placement across the two rows.
                        Grid.SetRowSpan(mops, 2);
                        mops.BeginAnimation(Border.OpacityProperty, new DoubleAnimation() { From = 0, To = 1, Duration = TimeSpan.FromMilliseconds(256) });
                        // This settings and monitoring overlay is also closed by the
                        // BookmarkDialog command, using the same fade-out and removal as the
                        // bookmark overlay, and its subscription ends with that close.
                        this.BookmarkDialog.Take(1).Subscribe(__ =>
                        {
                            var ani = new DoubleAnimation() { From = 1, To = 0, Duration = TimeSpan.FromMilliseconds(256) };
                            ani.Completed += new EventHandler((___, ____) =>
                            {
                                p.Children.Remove(border);
                                p.Children.Remove(mops);
                            });
                            border.BeginAnimation(Border.OpacityProperty, ani);
                            mops.BeginAnimation(Border.OpacityProperty, ani);
                        });
                    }
                }),
                ChangeToSteps.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // Switches the display to steps. Here the refresh runs inside the try, so
                        // a refresh failure is reported with the message box.
                        IsMillimeteters = false;
                        await TryUpdateStates();
                    }
                    catch (Exception e)
                    {
                        ConnectResponse = e.Message;
                        ModernDialog.ShowMessage(e.Message, "Things went wrong!", MessageBoxButton.OK);

                    }
                }),
                ChangeToMM.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // Only the flag change is guarded here; the refresh below runs outside the
                        // try, so its exceptions are not caught by this handler.
                        IsMillimeteters = true;
                    }
                    catch (Exception e)
                    {
                        ConnectResponse = e.Message;
                        ModernDialog.ShowMessage(e.Message, "Things went wrong!", MessageBoxButton.OK);

                    }
                    await TryUpdateStates();
                }),
                BookmarkDialog.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    // This refresh runs alongside the one-shot subscriptions that close any open
                    // overlay on the same command.
                    await TryUpdateStates();
                }),

                AddBookmark.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // The bookmark stores the position scaled by StepSize. For example,
                        // Position 1200 with StepSize 1, the default set at the end of the
                        // constructor, gives 1200. Its description is built from the raw step
                        // count.
                        var pos = Position * StepSize;
                        var description = GetStepsString(Position);  
                        this.PositionBookmarks.Add(new BookmarkViewModel(pos,description));

                    }
                    catch (Exception e)
                    {
                        ConnectResponse = e.Message;
                        ModernDialog.ShowMessage(e.Message, "Things went wrong!", MessageBoxButton.OK);

                    }
                }),

                ChangeHoldCurrent.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // Sends the typed hold current. Errors are swallowed silently, and the
                        // refresh then shows whatever value the device reports.
                        await PerformSetHoldCurrentAsync();
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                ChangeMoveCurrent.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        await PerformSetMoveCurrentAsync();
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),

                ChangeMicrostepping.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // Microstepping, PID toggle and the other silent handlers below share one
                        // shape: they ignore errors, then refresh the view states.
                        await PerformSetMicrosteppingAsync();
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                TogglePid.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        await PerformTogglePidAsync();
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                ChangePidSource.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // Unlike its neighbours, a failure changing the PID source is reported to
                        // the user through ConnectResponse and a dialog.
                        await PerformTogglePIDSource();
                    }
                    catch (Exception e)
                    {
                        ConnectResponse = e.Message;
                        ModernDialog.ShowMessage(e.Message, "Error!", MessageBoxButton.OK);

                    }
                    await TryUpdateStates();
                }),
                ChangePidTarget.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // These helpers are called synchronously, so the try covers only what each
                        // helper does before it returns.
                        OnOkCommandChangeUserPidTarget();
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                ChangePwm.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // PWM errors are reported in a dialog. The command can only run with a
                        // value from 0 to 100.
                        OnOkCommandChangeUserPwm();
                    }
                    catch (Exception e)
                    {
                        ConnectResponse = e.Message;
                        ModernDialog.ShowMessage(e.Message, "Error!", MessageBoxButton.OK);

                    }
                    await TryUpdateStates();
                }),
                ChangeTemperatureCompensationSource.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // Temperature compensation source, enabling and pausing each go through
                        // their own synchronous helper, and any error is silently ignored.
                        OnOkCommandChangeUserTemperatureCompensationSource();
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),

                ToggleTemperatureCompensationEnabled.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        OnOkCommandToggleTemperatureCompensationEnabled();
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                EnableTemperatureCompensation.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        OnOkCommandEnableTemperatureCompensationEnabled();
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                DisableTemperatureCompensation.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        OnOkCommandDisableTemperatureCompensationEnabled();
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),

                ToggleTemperatureCompensationPaused.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        OnOkCommandToggleTemperatureCompensationPaused();
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                PauseTemperatureCompensation.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        OnOkCommandEnableTemperatureCompensationPaused();
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                UnpauseTemperatureCompensation.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        OnOkCommandDisableTemperatureCompensationPaused();
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),

                ChangeTemperatureCompensationDelta.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // The typed delta is wrapped in a Temperature before it is sent. The
                        // command gate has already ensured it is above zero.
                        await ExecuteFocuserCommandAsync((f) => f.TemperatureCompensationDelta.SetAsync(new global::Dranetra.Data.Temperature(UserTemperatureCompensationDelta)), nameof(ChangeTemperatureCompensationDelta));
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                ChangeTemperatureCompensationFactor.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // The factor is sent as typed, with no range check, because this command
                        // has no enabling condition.
                        await ExecuteFocuserCommandAsync((f) => f.TemperatureCompensationFactor.SetAsync(UserTemperatureCompensationFactor), nameof(ChangeTemperatureCompensationFactor));
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                ChangeTemperatureCompensationPeriod.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // The cast to int drops fractional seconds before sending. For example,
                        // 90.7 seconds becomes TimeSpan.FromSeconds(90).
                        await ExecuteFocuserCommandAsync((f) => f.TemperatureCompensationPeriod.SetAsync(TimeSpan.FromSeconds((int)UserTemperatureCompensationPeriod.TotalSeconds)), nameof(ChangeTemperatureCompensationPeriod));
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                ChangeAmbientSensor.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        OnOkCommandChangeUserAmbientSensor();
                    }
                    catch 
                    {
                        
                    };
                    await TryUpdateStates();
                }),
                ToggleAutoDewEnabled.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        OnOkCommandChangeUserAutoDew();
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                ChangePidDewOffset.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // The dew offset is also wrapped in a Temperature before it is set on the
                        // device.
                        await ExecuteFocuserCommandAsync((f) => f.PidDewOffset.SetAsync(new global::Dranetra.Data.Temperature(UserPidDewOffset)), nameof(ChangePidDewOffset));
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                ChangeIlluminationLevel.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // The level is wrapped in IlluminationLevel; the command gate keeps it
                        // between 0 and 100.
                        await ExecuteFocuserCommandAsync((f) => f.IlluminationLevel.SetAsync(new IlluminationLevel(UserIlluminationLevel)), nameof(ChangeIlluminationLevel));
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),

                ToggleUseEndstop.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // Sends the current UseEndstop value as it stands; this handler does not
                        // invert it, so the bound value must already hold the wanted setting.
                        await ExecuteFocuserCommandAsync((f) => f.UseEndstop.SetAsync(UseEndstop), nameof(ToggleUseEndstop));
                    }
                    catch (Exception e)
                    {
                        ConnectResponse = e.Message;
                        ModernDialog.ShowMessage(e.Message, "Error!", MessageBoxButton.OK);

                    }
                    await TryUpdateStates();
                }),
                PerformZeroing.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // Zeroing failures are shown to the user, and the refresh afterwards
                        // reloads the position the device now reports.
                        await ExecuteFocuserCommandAsync((f) => f.ZeroAsync(), nameof(PerformZeroing));
                    }
                    catch (Exception e)
                    {
                        ConnectResponse = e.Message;
                        ModernDialog.ShowMessage(e.Message, "Error!", MessageBoxButton.OK);

                    }
                    await TryUpdateStates();
                }),
                ChangeSingleSteps.ObserveOnDispatcher().Subscribe(async _ =>
                {

                    try
                    {
                        // Sets the device's single step count, which StepUp and StepDown use as
                        // the size of each step.
                        await ExecuteFocuserCommandAsync((f) => f.SingleSteps.SetAsync(UserSingleSteps), nameof(ChangeSingleSteps));
                    }
                    catch (Exception e)
                    {
                        ConnectResponse = e.Message;
                        ModernDialog.ShowMessage(e.Message, "Error!", MessageBoxButton.OK);

                    }
                    await TryUpdateStates();
                }),
                ChangeJogSteps.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // Sets the jog step count. Errors are reported the same way as for single
                        // steps.
                        await ExecuteFocuserCommandAsync((f) => f.JogSteps.SetAsync(UserJogSteps), nameof(ChangeSingleSteps));
                    }
                    catch (Exception e)
                    {
                        ConnectResponse = e.Message;
                        ModernDialog.ShowMessage(e.Message, "Error!", MessageBoxButton.OK);

                    }
                    await TryUpdateStates();
                }),
                
                ChangeFocus.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        // Sends UserFocus to the device's Focus property and ignores any error.
                        await ExecuteFocuserCommandAsync((f) => f.Focus.SetAsync(UserFocus), nameof(ChangeUpDownKeysFlipped));
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                ChangeUpDownKeysFlipped.ObserveOnDispatcher().Subscribe(async _ =>
                {
                    try
                    {
                        await ExecuteFocuserCommandAsync((f) => f.UpDownKeysFlipped.SetAsync(UserUpDownKeysFlipped), nameof(ChangeUpDownKeysFlipped));
                    }
                    catch 
                    {

                    };
                    await TryUpdateStates();
                }),
                 Reset.ObserveOnDispatcher().Subscribe(async _ =>
                 {
                     try
                     {
                         await ExecuteFocuserCommandAsync((f) => f.ResetAsync(), nameof(Reset));
                     }

                     catch (Exception e)
                     {
                         ConnectResponse = e.Message;
                         ModernDialog.ShowMessage(e.Message, "Error reset to Factory Default!", MessageBoxButton.OK);

                     };
                     await TryUpdateStates();
                 }), 
                 Export.ObserveOnDispatcher().Subscribe(async _ =>
                 {
                     try
                     {
                         // Reads the device settings through the shared helper and serializes the
                         // result as indented JSON before asking for a file name.
                         var result = await ExecuteFocuserCommandAsync((f) => f.ExportSettingsAsync(), nameof(Export), false);
                         var json = JsonConvert.SerializeObject(result, Formatting.Indented);
                         // The save dialog lists only files with the .sdis extension and asks
                         // before overwriting an existing file.
                         var filter = "Steel Drive Settings|*.sdis";
                         var dialog = new Microsoft.Win32.SaveFileDialog();
                         dialog.OverwritePrompt = true;
                         dialog.Filter = filter;
                         // ShowDialog returns a nullable bool, so comparing to true treats both
                         // cancel and a null result as no save.
                         if (dialog.ShowDialog() == true)
                         {
                             var path = dialog.FileName;
                             // StreamWriter creates the file or truncates an existing one, so the
                             // export fully replaces its earlier contents.
                             using (var streamWriter = new StreamWriter(path))
                             {
                                 await streamWriter.WriteAsync(json);
                             }
                         }
                     }
                     catch (Exception e)
                     {
                         ConnectResponse = e.Message;
                         ModernDialog.ShowMessage(e.Message, "Error exporting!", MessageBoxButton.OK);

                     };
                     await TryUpdateStates();
                 }), 
                 
                
                 Import.ObserveOnDispatcher().Subscribe(async _ =>
                 {
                     try
                     {
                         var filter = "Steel Drive Settings|*.sdis";
                         var dialog = new Microsoft.Win32.OpenFileDialog();
                         dialog.Filter = filter;
                         // Cancelling the open dialog skips the import, but the state refresh
                         // after the catch still runs.
                         if (dialog.ShowDialog() == true)
                         {
                             var path = dialog.FileName;
                             var json = "";
                             using (var streamReader = new StreamReader(path))
                             {
                                 json = await streamReader.ReadToEndAsync();
                             }
                             // A settings file is a JSON object of key/value string pairs, the
                             // same shape Export writes.
                             var result = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                             // Null values are replaced by empty strings, so the device import
                             // always receives a non-null value for every key the file holds.
                             var nonNull = result.ToDictionary(kvp => kvp.Key, kvp => kvp.Value ?? string.Empty);

                             // Any read, parse or device failure ends in the catch below and is
                             // shown as an import error.
                             await ExecuteFocuserCommandAsync((f) => f.ImportSettingsAsync(nonNull), nameof(ChangeUpDownKeysFlipped));
                         }
                     }
                     catch (Exception e)
                     {
                         ConnectResponse = e.Message;
                         ModernDialog.ShowMessage(e.Message, "Error importing!", MessageBoxButton.OK);

                     };
                     await TryUpdateStates();
                 }),
                 this.ObservableForProperty(x => x.Position).Value().Subscribe(p =>
                 {
                     // Each position change adds a point to the plot series with the current local
                     // time as an OLE Automation date on the x axis. No point is added for the
                     // starting value, because ObservableForProperty emits only changes.
                     Position40mmData.Add(new DataPoint(DateTime.Now.ToOADate(), p));
                     // The model may be null here; the null-conditional call skips the update in
                     // that case while the data point is still recorded.
                     Model?.SetPosition(p);
                 })

            );

            // Defaults are set after all subscriptions exist. StepSize 1 makes bookmark positions
            // equal to step counts until it is changed.
            MinimumPosition = 0;
            MinimumPositionInSteps = 0;
            StepSize = 1;
            // The temperature range defaults to -20 to 40.
            MinimumTemperature = -20;
            MaximumTemperature = 40;
        }

        /// <summary>
        /// Replaces the active plugin with the one named in the settings and configures it. If the
        /// settings carry a variables dump, it then pushes that dump to the device.
        /// </summary>
        public async Task ConfigToDevice()
        {
            (selected.Plugin as IDisposable)?.Dispose();

            // The old plugin is disposed when it implements IDisposable and then cleared before
            // the replacement is looked up.
            selected.Plugin = null;

            var plugman = services.GetService<PluginManager>();
            // First throws InvalidOperationException when no plugin matches the name. When called
            // from the Settings subscription, that error reaches the dialog there.
            selected.Plugin = plugman.Plugins.First(p => p.Name == settings.PluginName);

            selected.Plugin.Configure(settings);

            // The dump is pushed only when VariablesDump is a string dictionary; any other value
            // skips the device step entirely.
            if (Settings.VariablesDump is IReadOnlyDictionary<string, string> settingsDump)
            {
                // Import needs an open connection, so the order is connect, then import, then
                // disconnect. ConfigureAwait(false) lets the continuations run off the UI thread.
                await ExecuteFocuserCommandAsync((f) => f.ConnectAsync(), nameof(Connect), false).ConfigureAwait(false);
                await ExecuteFocuserCommandAsync((f) => f.ImportSettingsAsync(settingsDump), nameof(Connect), false).ConfigureAwait(false);
                // The device is disconnected again after the import, leaving it in the same
                // unconnected state that ConfigToDevice expects at the start.
                await ExecuteFocuserCommandAsync((f) => f.DisconnectAsync(), nameof(Disconnect), true).ConfigureAwait(false);
            }
        }
    }
}
