/*
 * Raises ResetPeriodExceeded when, while switched on, Reset is not called within
 * RequiredResetPeriod. A one-shot System.Timers.Timer does the counting: SwitchOn starts it, each
 * Reset restarts it from zero, and SwitchOff stops it. A single timerLock keeps these three calls
 * from interleaving.
 */
namespace Dordetec.Dranetra.Devices.ControlPatterns
{
    using System;
    using System.Diagnostics;
    using global::Dranetra.Devices;

    public class TimerWatchdog : ISwitchableWatchdog
    {
        private readonly System.Timers.Timer timer;
        private readonly object timerLock;
        private bool on;
        private bool disposed;

        public TimerWatchdog(TimeSpan requiredResetPeriod)
        {
            RequiredResetPeriod = requiredResetPeriod;
            // The period is passed in milliseconds; a zero or negative period makes the Timer
            // constructor throw.
            timer = new System.Timers.Timer(requiredResetPeriod.TotalMilliseconds);
            // One-shot: after the event fires once, nothing more happens until Reset or SwitchOn
            // starts a new period.
            timer.AutoReset = false;
            timer.Elapsed += Elapsed;
            timerLock = new object();
        }

        /// <summary>
        /// Raised on the timer's own thread, not under timerLock.
        /// </summary>
        private void Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            OnResetPeriodExceeded();
        }

        public void Reset()
        {
            lock (timerLock)
            {
                // Ignored while switched off, so Reset alone never starts the countdown.
                if (!on)
                    return;

                // Disabling then enabling restarts the full interval; with a 2 s period, a Reset
                // at 1.5 s moves the deadline to 3.5 s.
                timer.Enabled = false;
                timer.Enabled = true;
                Trace.WriteLine("Watchdog reset.");
            }
        }

        public void SwitchOn()
        {
            lock (timerLock)
            {
                on = true;
                timer.Enabled = true;
            }
        }

        public void SwitchOff()
        {
            lock (timerLock)
            {
                on = false;
                timer.Enabled = false;
            }
        }

        public event EventHandler<ResetPeriodExceededEventArgs> ResetPeriodExceeded;
        private void OnResetPeriodExceeded()
        {
            ResetPeriodExceeded?.Invoke(this, new ResetPeriodExceededEventArgs());
        }

        public TimeSpan RequiredResetPeriod { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // The timer is stopped before it is disposed.
                timer.Enabled = false;
                timer.Dispose();
            }

            disposed = true;
        }

        ~TimerWatchdog()
        {
            Dispose(false);
        }
    }
}
