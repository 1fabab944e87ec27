/*
 * Focuser positioned by Length: current and target position, moving and homed flags, a temperature
 * reading, and async move, stop and home commands.
 */
using System.Threading.Tasks;
using Dranetra.Data;

namespace Dranetra.Devices.Focuser
{
    public interface IFocuser
    {
        IFocuserInfo Info { get; }

        Length Position { get; }

        Length TargetPosition { get; }

        bool IsMoving { get; }

        bool IsHomed { get; }

        Temperature Temperature { get; }

        Task MoveToAsync( Length position );

        Task StopAsync();

        Task HomeAsync();
    }
}
