namespace Dordetec.Abot.Focuser.Windows.Modern
{
    /// <summary>
    /// The app's event aggregator. Inside Dordetec.Abot.* the bare name EventAggregator would bind
    /// to the namespace of the aggregator library, so this class gives the app's files the name.
    /// </summary>
    public class EventAggregator : Dordetec.Abot.EventAggregator.EventAggregator
    {
    }
}
