namespace Dranetra.Devices.Dome
{
    /// <summary>
    /// Controllable openable that also publishes its openable values as streams.
    /// </summary>
    public interface IObservableControllableOpenable : IControllableOpenable, IObservableOpenable
    {
    }
}
