namespace Dranetra.Devices
{
    /// <summary>
    /// Connection state of a device; the names travel as strings, so keep them.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,

        Connecting,

        Connected,

        Disconnecting,

        Unknown,

        ConnectionError
    }

    public static class ConnectionStateExtensions
    {
        public static bool IsConnected( this ConnectionState state ) => state == ConnectionState.Connected;
    }
}
