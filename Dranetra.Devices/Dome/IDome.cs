/*
 * Controllable openable dome that adds capability info, a parked flag and an asynchronous park
 * command.
 */
using System.Threading.Tasks;

namespace Dranetra.Devices.Dome
{
    public interface IDome : IControllableOpenable
    {
        IDomeInfo Info { get; }

        bool IsParked { get; }
        
        Task ParkAsync();
    }
}
