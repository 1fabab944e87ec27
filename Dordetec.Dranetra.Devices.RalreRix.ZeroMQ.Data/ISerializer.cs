/*
 * Turns objects into bytes and bytes back into a requested type.
 */
namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    public interface ISerializer
    {
        byte[] Serialize(object o);
        T Deserialize<T>(byte[] data);
    }
}
