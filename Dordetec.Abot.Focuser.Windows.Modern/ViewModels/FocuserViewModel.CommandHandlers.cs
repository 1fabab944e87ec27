/*
 * Handles the focuser view model's OK commands. Each handler builds a setter call on the focuser
 * object and a readable description, then passes both to ExecuteFocuserCommandAsync with a third
 * argument of true. The value sent comes from a User-prefixed view-model property or a fixed bool,
 * and temperatures and PWM levels are wrapped in their value types first. All handlers are async
 * void, so callers cannot await them, and an exception escaping the await is raised on the
 * synchronization context instead of being returned to the caller.
 */
using System;
using System.Reactive.Linq;
using Dranetra.Data;
using FirstFloor.ModernUI.Windows.Controls;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using ReactiveUI;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Newtonsoft.Json;
using Microsoft.CSharp;

using System.Windows;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    public partial class FocuserViewModel : ReactiveUI.ReactiveObject, System.IDisposable
    {
        /// <summary>
        /// The description is formatted at once, but the lambda reads UserPidTarget only when
        /// ExecuteFocuserCommandAsync invokes it. If the property changes in between, the value
        /// sent differs from the label. The label and the call each build their own Temperature.
        /// </summary>
        async void OnOkCommandChangeUserPidTarget()
        {
            await ExecuteFocuserCommandAsync(
                f => f.PidTarget.SetAsync(new Temperature(UserPidTarget)),
                $"Change PID target to: {new Temperature(UserPidTarget)}",
                true);
        }

        /// <summary>
        /// Follows the same pattern, wrapping UserPwm in a PwmLevel separately for the call and for
        /// the label.
        /// </summary>
        async void OnOkCommandChangeUserPwm()
        {
            await ExecuteFocuserCommandAsync(
                f => f.Pwm.SetAsync(new PwmLevel(UserPwm)),
                $"Change PWM to: {new PwmLevel(UserPwm)}",
                true);
        }

        async void OnOkCommandChangeUserTemperatureCompensationSource()
        {
            await ExecuteFocuserCommandAsync(
                f => f.TemperatureCompensationSource.SetAsync(UserTemperatureCompensationSource),
                $"Change temperature compensation source to: {UserTemperatureCompensationSource}",
                true);
        }

        /// <summary>
        /// Despite the "Toggle" wording, this sends the current UserTemperatureCompensationEnabled
        /// value unchanged and does no inversion here.
        /// </summary>
        async void OnOkCommandToggleTemperatureCompensationEnabled()
        {
            await ExecuteFocuserCommandAsync(
                f => f.TemperatureCompensationEnabled.SetAsync(UserTemperatureCompensationEnabled),
                $"Toggle temperature compensation enabled state to: {UserTemperatureCompensationEnabled}",
                true);
        }

        /// <summary>
        /// Interpolating the constant true gives the label "Toggle temperature compensation enabled
        /// state to: True".
        /// </summary>
        async void OnOkCommandEnableTemperatureCompensationEnabled()
        {
            await ExecuteFocuserCommandAsync(
                f => f.TemperatureCompensationEnabled.SetAsync(true),
                $"Toggle temperature compensation enabled state to: {true}",
                true);
        }

        async void OnOkCommandDisableTemperatureCompensationEnabled()
        {
            await ExecuteFocuserCommandAsync(
                f => f.TemperatureCompensationEnabled.SetAsync(false),
                $"Toggle temperature compensation enabled state to: {false}",
                true);
        }

        /// <summary>
        /// Like the enabled toggle, this passes UserTemperatureCompensationPaused through as is.
        /// </summary>
        async void OnOkCommandToggleTemperatureCompensationPaused()
        {
            await ExecuteFocuserCommandAsync(
                f => f.TemperatureCompensationPaused.SetAsync(UserTemperatureCompensationPaused),
                $"Toggle temperature compensation paused state to: {UserTemperatureCompensationPaused}",
                true);
        }

        async void OnOkCommandEnableTemperatureCompensationPaused()
        {
            await ExecuteFocuserCommandAsync(
                f => f.TemperatureCompensationPaused.SetAsync(true),
                $"Toggle temperature compensation paused state to: {true}",
                true);
        }

        async void OnOkCommandDisableTemperatureCompensationPaused()
        {
            await ExecuteFocuserCommandAsync(
                f => f.TemperatureCompensationPaused.SetAsync(false),
                $"Toggle temperature compensation paused state to: {false}",
                true);
        }

        /// <summary>
        /// The delta is wrapped in a Temperature, as the PID target is.
        /// </summary>
        async void OnOkCommandChangeUserTemperatureCompensationDelta()
        {
            await ExecuteFocuserCommandAsync(
                f => f.TemperatureCompensationDelta.SetAsync(new Temperature(UserTemperatureCompensationDelta)),
                $"Change temperature compensation delta to: {new Temperature(UserTemperatureCompensationDelta)}",
                true);
        }

        /// <summary>
        /// Reads TemperatureCompensationFactor, not a User-prefixed property, and sends it without
        /// wrapping.
        /// </summary>
        async void OnOkCommandChangeTemperatureCompensationFactor()
        {
            await ExecuteFocuserCommandAsync(
                f => f.TemperatureCompensationFactor.SetAsync(TemperatureCompensationFactor),
                $"Change temperature compensation factor to:  {TemperatureCompensationFactor}",
                true);
        }

        async void OnOkCommandChangeUserTemperatureCompensationPeriod()
        {
            await ExecuteFocuserCommandAsync(
                f => f.TemperatureCompensationPeriod.SetAsync(UserTemperatureCompensationPeriod),
                $"Change temperature compensation period to:  {UserTemperatureCompensationPeriod}",
                true);
        }

        /// <summary>
        /// Sends UserAmbientSensor without conversion, and the label shows its string form.
        /// </summary>
        async void OnOkCommandChangeUserAmbientSensor()
        {
            await ExecuteFocuserCommandAsync(
                f => f.AmbientSensor.SetAsync(UserAmbientSensor),
                $"Changed ambient sensor to: {UserAmbientSensor}",
                true);
        }

        /// <summary>
        /// Writes UserAutoDewEnabled to the focuser's AutoDewEnabled setting.
        /// </summary>
        async void OnOkCommandChangeUserAutoDew()
        {
            await ExecuteFocuserCommandAsync(
                f => f.AutoDewEnabled.SetAsync(UserAutoDewEnabled),
                $"Toggle AutoDew state to:  {UserAutoDewEnabled}",
                true);
        }
    }
}
