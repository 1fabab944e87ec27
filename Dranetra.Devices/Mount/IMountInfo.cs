/*
 * Capability flags telling whether a mount can home and whether it can unpark.
 */
namespace Dranetra.Devices.Mount
{
    public interface IMountInfo
    {
        bool CanHome { get; }

        bool CanUnpark { get; }
    }
}
