using System;
using System.Threading.Tasks;

namespace Dordetec.Dranetra.Devices.RalreRix.Data
{
    /// <summary>
    /// Untyped setter, used where the value arrives as an object (e.g. from JSON).
    /// </summary>
    public interface IFocuserVariable
    {
        Task SetAsync(object value);
    }

    /// <summary>
    /// One focuser setting: its current value, the sequence of its values and its setter.
    /// </summary>
    public interface IFocuserVariable<T> : IFocuserVariable
    {
        IObservable<T> ValueSequence { get; }

        T Value { get; }

        Task SetAsync(T value);
    }
}
