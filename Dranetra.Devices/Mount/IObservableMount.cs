/*
 * Mount that also pushes its state as sequences: moving, homed and parked flags, tracking mode,
 * current and target coordinates in both equatorial and horizontal form, time to limit and pier
 * side. There is one sequence for each IMount getter, except Info, which has none.
 */
using System;
using Dranetra.Data;

namespace Dranetra.Devices.Mount
{
    public interface IObservableMount : IMount
    {
        IObservable< bool > IsMovingSequence { get; }

        IObservable< bool > IsHomedSequence { get; }

        IObservable< bool > IsParkedSequence { get; }
        
        IObservable< TrackingMode > TrackingModeSequence { get; }

        IObservable< EquatorialCoordinates > EquatorialCoordinatesSequence { get; }
        
        IObservable< EquatorialCoordinates > TargetEquatorialCoordinatesSequence { get; }
        
        IObservable< HorizontalCoordinates > HorizontalCoordinatesSequence { get; }
        
        IObservable< HorizontalCoordinates > TargetHorizontalCoordinatesSequence { get; }

        IObservable< TimeSpan > TimeToLimitSequence { get; }
        
        IObservable< PierSide > PierSideSequence { get; }
    }
}
