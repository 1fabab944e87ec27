namespace Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries
{
    public static partial class Query
    {
    }
}
