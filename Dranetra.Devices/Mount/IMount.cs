/*
 * Mount contract with async commands to slew to a target, park, home, stop and start tracking. It
 * reports current and target positions in both equatorial and horizontal coordinates, along with
 * motion, homed and parked flags, tracking mode, pier side and time to limit.
 */
using System;
using System.Threading.Tasks;
using Dranetra.Data;

namespace Dranetra.Devices.Mount
{
    public interface IMount
    {
        /// <summary>
        /// Two overloads let a target be given in either coordinate system.
        /// </summary>
        Task GoToAsync( EquatorialCoordinates coordinates );
        Task GoToAsync( HorizontalCoordinates coordinates );

        Task ParkAsync();

        Task HomeAsync();

        Task StopAsync();

        Task StartTrackingAsync();
        
        TrackingMode TrackingMode { get; }

        EquatorialCoordinates EquatorialCoordinates { get; }
        
        HorizontalCoordinates HorizontalCoordinates { get; }

        EquatorialCoordinates TargetEquatorialCoordinates { get; }

        HorizontalCoordinates TargetHorizontalCoordinates { get; }

        bool IsMoving { get; }

        bool IsHomed { get; }

        bool IsParked { get; }
        
        TimeSpan TimeToLimit { get; }
        
        PierSide PierSide { get; }

        IMountInfo Info { get; }
    }
}
