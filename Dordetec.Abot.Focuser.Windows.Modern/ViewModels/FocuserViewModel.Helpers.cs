/*
 * Static helpers turn an object's PropertyChanged notifications into an EventPattern<EventArgs>
 * stream, check a Celsius reading before wrapping it in a Temperature, and release the view
 * model's held subscriptions on disposal.
 */
using Dranetra.Data;
using ReactiveUI;
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    public partial class FocuserViewModel : ReactiveObject, IDisposable
    {
        private static IObservable<EventPattern<EventArgs>> GetChildrenChangeSequence<T>(T parent)
        {
            // T has no constraint, so whether parent exposes a PropertyChanged event is only found
            // when the event is looked up by name at run time.
            return Observable.Select(
                Observable.FromEventPattern<PropertyChangedEventArgs>(parent, nameof(INotifyPropertyChanged.PropertyChanged)),
                UpcastEventArgs);
        }

        private static EventPattern<EventArgs> UpcastEventArgs<TArgs>(EventPattern<TArgs> pattern)
            where TArgs : EventArgs
        {
            // Keeps sender and arguments but types the arguments as plain EventArgs, so streams
            // with different argument types can share one element type.
            return new EventPattern<EventArgs>(pattern.Sender, pattern.EventArgs);
        }

        private static Temperature GetTemperature(double celsius)
        {
            // NaN and both infinities are rejected, while any finite value, negative included,
            // passes through unchanged.
            if (double.IsNaN(celsius) || double.IsInfinity(celsius))
            {
                throw new ArgumentException("The temperature must be a number.");
            }

            return new Temperature(celsius);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each field is null-checked, so disposal works even when a subscription was never
                // created; with disposing false nothing is released.
                dataStreamDisposable?.Dispose();
                movementLoggingSubscription?.Dispose();
                settingsStreamDisposable?.Dispose();
                snapshotStreamDisposable?.Dispose();
                commandDisposable?.Dispose();
            }
        }
    }
}
