/*
 * Dome that rotates in azimuth: current and target Angle, rotation, shutter and homed flags, and
 * async commands to set azimuth, stop rotation or the shutter separately, and home.
 */
using System.Threading.Tasks;
using Dranetra.Data;

namespace Dranetra.Devices.Dome
{
    public interface IRotatingDome : IDome
    {
        Angle Azimuth { get; }

        Angle TargetAzimuth { get; }

        bool IsRotating { get; }

        bool IsShutterMoving { get; }

        bool IsHomed { get; }

        Task SetAzimuthAsync( Angle azimuth );

        Task StopRotationAsync();

        Task StopShutterAsync();

        Task HomeAsync();
    }
}
