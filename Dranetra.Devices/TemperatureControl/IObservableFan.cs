/*
 * Fan state, speed and target speed as sequences; the interface stands alone and does not derive
 * from IFan.
 */
using System;

namespace Dranetra.Devices.TemperatureControl
{
    public interface IObservableFan
    {
        IObservable< FanState > FanStateSequence { get; }

        IObservable< double > SpeedSequence { get; }

        IObservable< double > TargetSpeedSequence { get; }
    }
}
