/*
 * Base for replies to a command, holding the Guid of the command answered in a data-contract field
 * so the link survives serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    [Serializable]
    [DataContract]
    public abstract class CommandResult
    {
        [DataMember]
        private readonly Guid referenceId;

        public Guid ReferenceId => referenceId;

        public CommandResult(Guid referenceId)
        {
            this.referenceId = referenceId;
        }
    }
}
