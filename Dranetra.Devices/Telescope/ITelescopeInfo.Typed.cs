/*
 * Telescope whose Info is narrowed to a given info type by hiding the base property.
 */
namespace Dranetra.Devices.Telescope
{
    public interface ITelescopeInfo< TTelescopeInfo > : ITelescope
        where TTelescopeInfo : ITelescopeInfo
    {
        new TTelescopeInfo Info { get; }
    }
}
