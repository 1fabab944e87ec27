namespace InstallerUI
{
    /// <summary>
    /// Message the pages and the shell exchange through the event aggregator: what happened and
    /// its flag (for example CanProceed with the licence checkbox's state).
    /// </summary>
    public class InstallerEvent
    {
        public InstallerEvent(InstallerEventType type, bool value)
        {
            this.Type = type;
            this.Value = value;
        }

        public InstallerEventType Type { get; private set; }

        public bool Value { get; private set; }
    }
}
