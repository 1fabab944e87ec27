/*
 * Adds asynchronous open, close, stop and set-level commands to an openable.
 */
using System.Threading.Tasks;

namespace Dranetra.Devices.Dome
{
    public interface IControllableOpenable : IOpenable
    {
        Task OpenAsync();

        Task CloseAsync();

        Task SetOpeningLevelAsync( float openingLevel );

        Task StopAsync();
    }
}
