/*
 * Runs the focuser's device actions for this view model. Each handler passes one device call as a
 * lambda, a text label and the flag true to ExecuteFocuserCommandAsync. Disconnect also tears down
 * the view model's stream subscriptions, some before the disconnect call and one after it. Moves
 * and adjustments send either a millimetre Length or a rounded integer step count, depending on
 * IsMillimeteters. The setting handlers send backing-field values, while their labels read the
 * matching properties.
 */
using Dranetra.Data;
using Dranetra.Devices;
using JetBrains.Annotations;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using PluginContracts;
using ReactiveUI;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Logging.Interfaces;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.PlatformServices;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    public partial class FocuserViewModel : ReactiveObject, IDisposable
    {
        #region Methods

        [NotNull]
        private async Task PerformDisconnect()
        {
            // The snapshot stream and movement logging are released before the disconnect call is
            // sent. Setting each field to null lets a repeated disconnect skip them through the
            // null-conditional calls.
            snapshotStreamDisposable?.Dispose();
            snapshotStreamDisposable = null;
            movementLoggingSubscription?.Dispose();
            movementLoggingSubscription = null;
            // The state stays Unknown while the disconnect is awaited. It becomes Disconnected
            // only once the awaited call completes.
            ConnectionState = ConnectionState.Unknown;
            await ExecuteFocuserCommandAsync(
                    f => f.DisconnectAsync(),
                    "Disconnect",
                    true);

            // The data stream is released only after the disconnect call has been awaited, unlike
            // the two subscriptions above.
            dataStreamDisposable?.Dispose();
            dataStreamDisposable = null;
            ConnectionState = ConnectionState.Disconnected;
            IsConnected = false;
        }

        [NotNull]
        private Task PerformResetSafeStateAsync()
        {
            return ExecuteFocuserCommandAsync(
                f => f.ResetSafeStateAsync(),
                "Reset safe state async",
                true);
        }

        [NotNull]
        private Task PerformMoveToAsync()
        {
            // In millimetre mode, SelectedPosition is read as millimetres. Otherwise it is read as
            // motor steps.
            if (IsMillimeteters)
            {
                var length =
                    Length.FromMillimeters(SelectedPosition);

                return ExecuteFocuserCommandAsync(
                        f => f.MoveToAsync(length),
                        $"Move to {length.Millimeters}mm",
                        true);
            }

            // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4
            // before the cast to int.
            var steps = (int)Math.Round(SelectedPosition);
            return ExecuteFocuserCommandAsync(
                    f => f.MoveToAsync(steps),
                    $"Move to {steps} steps",
                    true);
        }
        private Task PerformAdjustUp()
        {
            if (IsMillimeteters)
            {
                // Adjust up sends a positive relative offset of StepSize millimetres.
                var length = Length.FromMillimeters(StepSize);
                return ExecuteFocuserCommandAsync(
                        f => f.AdjustPositionAsync(length),
                        "Adjust up",
                        true);
            }

            // StepSize is rounded to whole steps for the relative move. For example, 10.4 becomes
            // 10.
            return ExecuteFocuserCommandAsync(
                    f => f.AdjustPositionAsync((int)Math.Round(StepSize)),
                    "Adjust up",
                    true);
        }
        private Task PerformAdjustDown()
        {
            if (IsMillimeteters)
            {
                // StepSize is negated to move down by the same distance.
                var length = Length.FromMillimeters(-StepSize);
                return ExecuteFocuserCommandAsync(
                        f => f.AdjustPositionAsync(length),
                        "Adjust down",
                        true);
            }

            // The value is rounded first and negated second, so a StepSize of 2.5 rounds to 2 and
            // is sent as -2.
            return ExecuteFocuserCommandAsync(
                    f => f.AdjustPositionAsync(-(int)Math.Round(StepSize)),
                    "Adjust down",
                    true);
        }

        [NotNull]
        private Task PerformStopAsync()
        {
            return ExecuteFocuserCommandAsync(
                    f => f.StopAsync(),
                    "Stop",
                    true);
        }
        [NotNull]
        private Task PerformSetHoldCurrentAsync()
        {
            // The lambda reads userHoldCurrent only when ExecuteFocuserCommandAsync invokes it.
            // The label is built immediately from UserHoldCurrent.
            return ExecuteFocuserCommandAsync(
                f => f.HoldCurrent.SetAsync(new PotentiometerSetting(userHoldCurrent)),
                $"Change hold current to: {UserHoldCurrent}",
                true);
        }
        [NotNull]
        private Task PerformSetMoveCurrentAsync()
        {
            return ExecuteFocuserCommandAsync(
                f => f.MoveCurrent.SetAsync(new PotentiometerSetting(userMoveCurrent)),
                $"Change move current to: {UserMoveCurrent}",
                true);
        }
        [NotNull]
        private Task PerformSetMicrosteppingAsync()
        {
            // The stored value is wrapped in a Microstepping before it is sent to the device.
            return ExecuteFocuserCommandAsync(
                f => f.Microstepping.SetAsync(new Microstepping(userMicrostepping)),
                $"Change microstepping to: {UserMicrostepping}",
                true);
        }

        [NotNull]
        private Task PerformTogglePidAsync()
        {
            // The boolean field is sent directly as the new PID enabled setting.
            return ExecuteFocuserCommandAsync(
                f => f.PidEnabled.SetAsync(userPidEnabled),
                $"Change PID enabled to: {UserPidEnabled}",
                true);
        }
        [NotNull]
        private Task PerformTogglePIDSource()
        {
            return ExecuteFocuserCommandAsync(
                f => f.PidSource.SetAsync(userPidSource),
                $"Change PID source to: {UserPidSource}",
                true);
        }

        #endregion
    }
}
