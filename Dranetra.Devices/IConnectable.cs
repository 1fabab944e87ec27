using System;
using System.Threading.Tasks;

namespace Dranetra.Devices
{
    /// <summary>
    /// A device that is connected and disconnected on request.
    /// </summary>
    public interface IConnectable
    {
        ConnectionState ConnectionState { get; }

        Task ConnectAsync();

        Task DisconnectAsync();
    }

    /// <summary>
    /// Connectable that publishes each state change.
    /// </summary>
    public interface IObservableConnectable : IConnectable
    {
        IObservable< ConnectionState > ConnectionStateSequence { get; }
    }
}
