/*
 * Generic reply that simply wraps one value of type TValue, exposed read-only through Value.
 */
using Dordetec.Dranetra.Devices.RalreRix.Data;

namespace Dordetec.Dranetra.Devices.RalreRix.Protocol
{
    public class ValueReply<TValue> : IValueReply<TValue>
    {
        public TValue Value { get; }

        public ValueReply(TValue value)
        {
            Value = value;
        }
    }
}
