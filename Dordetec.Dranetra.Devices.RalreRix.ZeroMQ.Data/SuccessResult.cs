/*
 * A reply to the command with ReferenceId carrying an untyped Payload as a data member; ToString
 * shows only the Id and Success.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    [Serializable]
    [DataContract]
    public class SuccessResult : CommandResult
    {
        [DataMember]
        public object Payload { get; }

        public SuccessResult(Guid referenceId, object payload)
            : base(referenceId)
        {
            Payload = payload;
        }

        public override string ToString() => $"{ReferenceId} Success";
    }
}
