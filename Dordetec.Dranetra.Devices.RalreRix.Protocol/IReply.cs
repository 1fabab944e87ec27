namespace Dordetec.Dranetra.Devices.RalreRix.Protocol
{
    /// <summary>
    /// Marker for anything a device reply is parsed into.
    /// </summary>
    public interface IReply
    {
    }
}
