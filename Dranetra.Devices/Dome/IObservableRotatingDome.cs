/*
 * Rotating dome that also pushes its state as sequences: current and target azimuth as Angle
 * values, plus rotation, shutter-motion and homed flags, one for each added IRotatingDome getter.
 */
using System;

namespace Dranetra.Devices.Dome
{
    public interface IObservableRotatingDome : IObservableDome, IRotatingDome
    {
        IObservable< Data.Angle > AzimuthSequence { get; }
        
        IObservable< Data.Angle > TargetAzimuthSequence { get; }
        
        IObservable< bool > IsRotatingSequence { get; }

        IObservable< bool > IsShutterMovingSequence { get; }

        IObservable< bool > IsHomedSequence { get; }
    }
}
