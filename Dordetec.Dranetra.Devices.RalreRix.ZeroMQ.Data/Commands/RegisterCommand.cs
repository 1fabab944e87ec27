/*
 * A command with no payload besides its timeout and the inherited Id; ToString reports it as
 * Register.
 */
using System;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data.Commands
{
    [Serializable]
    public class RegisterCommand : ZmqCommand
    {
        public RegisterCommand(TimeSpan timeout)
        {
            Timeout = timeout;
        }

        public override TimeSpan Timeout { get; }

        public override string ToString() => $"Register";
    }
}
