/*
 * A reply reporting a failure of the command with ReferenceId, with a message text; ToString
 * prints the Id followed by that message.
 */
using System;
using System.Runtime.Serialization;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    [Serializable]
    [DataContract]
    public class ErrorResult : CommandResult
    {
        [DataMember]
        private readonly string message;

        public string Message => message;

        public ErrorResult(Guid referenceId, string message)
            : base(referenceId)
        {
            this.message = message;
        }

        public override string ToString() => $"{ReferenceId} Error: {Message}";
    }
}
