using System;

namespace Dordetec.Abot.Focuser.Windows.Modern.Infrastructure.Notifications
{
    /// <summary>
    /// A console message, stamped with the local time it was made.
    /// </summary>
    public class Message
    {
        public Message(string text, MessageLevels level)
        {
            Text = text;
            Level = level;
            LocalTimestamp = DateTime.Now;
        }

        public string Text { get; }

        public MessageLevels Level { get; }

        public DateTime LocalTimestamp { get; }
    }
}
