/*
 * Rounds a TimeSpan up to whole milliseconds as int, so 1.2 ms becomes 2.
 */
using System;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    public static class TimeoutUtils
    {
        public static int AsTimeout(this TimeSpan span) => (int)Math.Ceiling(span.TotalMilliseconds);
    }
}
