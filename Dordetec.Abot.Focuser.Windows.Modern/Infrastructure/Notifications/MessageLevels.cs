using System;

namespace Dordetec.Abot.Focuser.Windows.Modern.Infrastructure.Notifications
{
    /// <summary>
    /// Levels of console messages; a filter is any combination of them.
    /// </summary>
    [Flags]
    public enum MessageLevels
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 4,
        Override = 8,
        All = Info | Warning | Error | Override
    }
}
