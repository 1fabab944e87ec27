/*
 * Names the sensor a temperature comes from, using the device's numeric codes. Match picks one of
 * three callbacks by source, so a caller covers every case without writing its own switch.
 */
using System;

namespace Dordetec.Dranetra.Devices.RalreRix.Data
{
    /// <summary>
    /// The numbers are the device codes; the names travel in JSON and settings.
    /// </summary>
    public enum TemperatureSource
    {
        FirstSensor = 0,
        SecondSensor = 1,
        AverageSensor = 2
    }

    public static class TemperatureSourceExtensions
    {
        public static T Match<T>(this TemperatureSource source, Func<T> first, Func<T> second, Func<T> average)
        {
            switch (source)
            {
                case TemperatureSource.FirstSensor:
                    return first();

                case TemperatureSource.SecondSensor:
                    return second();

                case TemperatureSource.AverageSensor:
                    return average();

                default:
                    // Reached only for an integer cast to the enum that is not 0, 1 or 2.
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }
    }
}
