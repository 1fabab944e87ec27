using NetMQ;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data.Commands;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Supervisor
{
    /// <summary>
    /// A Register call that is answered once its host reports HostCreated.
    /// </summary>
    public class FinishAwaiter
    {
        public FinishAwaiter(NetMQMessage message, ZmqCommand command)
        {
            Message = message;
            Command = command;
        }

        public NetMQMessage Message { get; }

        public ZmqCommand Command { get; }
    }
}
