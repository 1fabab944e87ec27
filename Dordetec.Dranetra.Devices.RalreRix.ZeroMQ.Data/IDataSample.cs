namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data
{
    /// <summary>
    /// Marker for anything published on a sample topic; the deserialization target of the client.
    /// </summary>
    public interface IDataSample
    {
    }
}
