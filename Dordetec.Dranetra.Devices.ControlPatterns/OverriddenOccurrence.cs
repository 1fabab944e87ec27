/*
 * Wraps one value of type T as an occurrence overridden by that value, exposing it typed through
 * Current, untyped through the non-generic interface, and as a data-contract member for
 * serialization.
 */
namespace Dordetec.Dranetra.Devices.ControlPatterns
{
    using System.Runtime.Serialization;

    [DataContract]
    public class OverriddenOccurrence<T> : IOverriddenOccurrence<T>
    {
        [DataMember]
        private readonly T current;

        public OverriddenOccurrence(T current)
        {
            this.current = current;
        }

        public T Current { get { return current; } }

        object IOverriddenOccurrence.Current { get { return current; } }

        public override string ToString() => $"Overridden by {current}";
    }
}
