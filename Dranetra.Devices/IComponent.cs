using System;

namespace Dranetra.Devices
{
    /// <summary>
    /// A device component with user notifications, heartbeats and a safe state.
    /// </summary>
    public interface IComponent
    {
        IObservable< string > Notifications { get; }

        IObservable< DateTimeOffset > Heartbeats { get; }

        bool IsInSafeState { get; }
    }

    /// <summary>
    /// Component that also publishes its safe state.
    /// </summary>
    public interface IObservableComponent : IComponent
    {
        IObservable< bool > IsInSafeStateSequence { get; }
    }
}
