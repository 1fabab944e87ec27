using System;
using System.Collections.Generic;

namespace Dordetec.Dranetra.Devices.RalreRix.Data
{
    /// <summary>
    /// The rows fetched in one poll. A row happened at ReferenceTime plus its ElapsedMilliseconds.
    /// </summary>
    public class MovementLog
    {
        public DateTimeOffset ReferenceTime { get; }

        public IReadOnlyList<RawMovementLog> RawLogs { get; }

        public MovementLog(DateTimeOffset referenceTime, IReadOnlyList<RawMovementLog> rawLogs)
        {
            ReferenceTime = referenceTime;
            RawLogs = rawLogs;
        }
    }
}
