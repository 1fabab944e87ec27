/*
 * Rotator positioned by Angle, reporting the current and target angle plus moving and homed flags,
 * with async move, stop and home commands.
 */
using System.Threading.Tasks;
using Dranetra.Data;

namespace Dranetra.Devices.Rotator
{
    public interface IRotator
    {
        Angle Position { get; }

        Angle TargetPosition { get; }

        bool IsMoving { get; }

        bool IsHomed { get; }

        Task MoveToAsync( Angle position );

        Task StopAsync();

        Task HomeAsync();
    }
}
