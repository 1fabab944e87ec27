/*
 * Watchdog that never fires. It only stores the required reset period. Reset, SwitchOn, SwitchOff
 * and Dispose do nothing, and handlers added to ResetPeriodExceeded are dropped, so none is ever
 * invoked.
 */
using System;

using Dranetra.Devices;

namespace Dordetec.Dranetra.Devices.ControlPatterns
{
    public class DummyTimerWatchdog : ISwitchableWatchdog, IWatchdog
    {
        public DummyTimerWatchdog(TimeSpan requiredResetPeriod)
        {
            RequiredResetPeriod = requiredResetPeriod;
        }

        public TimeSpan RequiredResetPeriod { get; }
        public void Reset() { }
        public event EventHandler<ResetPeriodExceededEventArgs> ResetPeriodExceeded
        {
            add { }
            remove { }
        }

        public void SwitchOff() { }
        public void SwitchOn() { }
        public void Dispose() { }
    }
}
