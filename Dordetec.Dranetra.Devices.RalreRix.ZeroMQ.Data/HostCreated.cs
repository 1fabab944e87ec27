/*
 * A reply with a success flag and optional error text; it is tied to no command, so its
 * ReferenceId is Guid.Empty and ToString is just HostCreated.
 */
using System;
using System.Runtime.Serialization;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    [Serializable]
    [DataContract]
    public class HostCreated : CommandResult
    {
        [DataMember]
        public bool Succeeded { get; }

        [DataMember]
        public string Error { get; }

        public HostCreated(bool succeeded, string error = null)
            : base(Guid.Empty)
        {
            this.Succeeded = succeeded;
            this.Error = error;
        }

        public override string ToString() => "HostCreated";
    }
}
