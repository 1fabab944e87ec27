/*
 * A reply tied to ReferenceId that carries two texts, Previous and Current, as private
 * data-contract fields exposed read-only; ToString renders the Id, then "Overridden:", previous,
 * "by" and current.
 */
using System;
using System.Runtime.Serialization;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    [Serializable]
    [DataContract]
    public class OverriddenResult : CommandResult
    {
        [DataMember]
        private readonly string previous;
        [DataMember]
        private readonly string current;

        public string Previous => previous;
        public string Current => current;

        public OverriddenResult(Guid referenceId, string previous, string current)
            : base(referenceId)
        {
            this.previous = previous;
            this.current = current;
        }

        public override string ToString() => $"{ReferenceId} Overridden: {Previous} by {Current}";
    }
}
