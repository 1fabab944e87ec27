/*
 * Declares a reply that carries a typed value on top of the IReply contract.
 */
namespace Dordetec.Dranetra.Devices.RalreRix.Protocol
{
    public interface IValueReply<out TValue> : IReply
    {
        TValue Value { get; }
    }
}
