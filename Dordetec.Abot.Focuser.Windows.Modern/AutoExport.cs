/*
 * Triggers a settings export on the controller whenever any of the listed settings changes. Each
 * setting becomes a Unit signal that fires only when its value differs from the one before. The
 * signals are merged and throttled, so a burst of changes leads to one export once limitingSpan
 * passes with no new change. Concat runs each export's async call after the previous one finishes
 * and emits the dictionary it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    internal static class AutoExport
    {
        public static IObservable<IReadOnlyDictionary<string, string>> GenerateAutoExportSequence(Dordetec.Dranetra.Devices.RalreRix.Data.ISteelDriveController controller, TimeSpan limitingSpan)
        {
            var sequence = new IObservable<Unit>[]
            {
                controller.IlluminationLevel.GetChange(),
                controller.TemperatureCompensationSource.GetChange(),
                controller.TemperatureCompensationEnabled.GetChange(),
                controller.TemperatureCompensationPaused.GetChange(),
                controller.TemperatureCompensationPeriod.GetChange(),
                controller.TemperatureCompensationFactor.GetChange(),
                controller.TemperatureCompensationDelta.GetChange(),
                controller.Name.GetChange(),
                controller.UseEndstop.GetChange(),
                controller.FirstSensorOffset.GetChange(),
                controller.SecondSensorOffset.GetChange(),
                controller.PidSource.GetChange(),
                controller.PidEnabled.GetChange(),
                controller.PidTarget.GetChange(),
                controller.Pwm.GetChange(),
                controller.MoveCurrent.GetChange(),
                controller.HoldCurrent.GetChange(),
                controller.Rcx.GetChange(),
                controller.Microstepping.GetChange(),
                controller.JogSteps.GetChange(),
                controller.SingleSteps.GetChange(),
                controller.Focus.GetChange(),
                controller.UpDownKeysFlipped.GetChange(),
                controller.AmbientSensor.GetChange(),
                controller.AutoDewEnabled.GetChange(),
                controller.PidDewOffset.GetChange(),
                controller.StepLengthSequence.GetChange(),
                controller.LimitStepsSequence.GetChange()
            };
            // Throttle emits only the last signal of a burst. With a 2 s span, changes at 0 s, 1 s
            // and 1.5 s give a single export at 3.5 s.
            return sequence
                .Merge()
                .Throttle(limitingSpan)
                .Select(_ => Observable.FromAsync(() => controller.ExportSettingsAsync()))
                .Concat();
        }

        /// <summary>
        /// The first value a sequence emits always passes, since there is no earlier value to
        /// compare it with.
        /// </summary>
        private static IObservable<Unit> GetChange<T>(this IObservable<T> source)
        {
            return source.DistinctUntilChanged().Select(_ => Unit.Default);
        }

        private static IObservable<Unit> GetChange<T>(this Dordetec.Dranetra.Devices.RalreRix.Data.IFocuserVariable<T> variable)
        {
            return variable.ValueSequence.GetChange();
        }

        /// <summary>
        /// Keeps an item only if it arrives more than debouncePeriod after the last kept item. The
        /// start value is the default Timestamped, so the first item always passes. With 1 s, items
        /// at 0, 0.5, 1.2 and 1.8 s keep 0 and 1.2 s.
        /// </summary>
        public static IObservable<T> Debounce<T>(this IObservable<T> source, TimeSpan debouncePeriod)
        {
            return source
                .Timestamp()
                .Scan((Last: default(Timestamped<T>), IsNew: false), (acc, item) => item.Timestamp - acc.Last.Timestamp > debouncePeriod ? (item, true) : (acc.Last, false))
                .Where(acc => acc.IsNew)
                .Select(acc => acc.Last.Value);
        }
    }
}
