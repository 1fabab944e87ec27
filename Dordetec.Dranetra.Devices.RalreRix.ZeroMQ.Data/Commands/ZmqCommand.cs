/*
 * Base for all commands: each instance gets a fresh Guid when constructed, serialized as a data
 * member, while subclasses supply the Timeout.
 */
using System;
using System.Runtime.Serialization;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data.Commands
{
    [Serializable]
    [DataContract]
    public abstract class ZmqCommand
    {
        public Guid Id => id;

        public abstract TimeSpan Timeout { get; }
        
        [DataMember]
        private readonly Guid id;

        protected ZmqCommand()
        {
            this.id = Guid.NewGuid();
        }
    }
}
