using System;

namespace Dranetra.Devices
{
    /// <summary>
    /// Raises ResetPeriodExceeded when not reset within RequiredResetPeriod.
    /// </summary>
    public interface IWatchdog : IDisposable
    {
        TimeSpan RequiredResetPeriod { get; }

        void Reset();

        event EventHandler< ResetPeriodExceededEventArgs > ResetPeriodExceeded;
    }

    /// <summary>
    /// Watchdog that only guards while switched on.
    /// </summary>
    public interface ISwitchableWatchdog : IWatchdog
    {
        void SwitchOn();

        void SwitchOff();
    }

    public class ResetPeriodExceededEventArgs : EventArgs
    {
    }
}
