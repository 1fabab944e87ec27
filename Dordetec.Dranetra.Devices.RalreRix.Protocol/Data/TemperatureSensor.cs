namespace Dordetec.Dranetra.Devices.RalreRix.Data
{
    /// <summary>
    /// The numbers are the device codes.
    /// </summary>
    public enum TemperatureSensor
    {
        FirstSensor = 0,
        SecondSensor = 1
    }
}
