using System;
using System.Reactive.Linq;
using Microsoft.Extensions.DependencyInjection;
using PluginContracts;
using Dordetec.Abot.Focuser.Windows.Modern.Infrastructure.Notifications;
using Dordetec.Abot.Focuser.Windows.Modern.Managers;
using ReactiveUI;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    public partial class FocuserViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Saves the settings once they have stopped changing for a few seconds.
        /// </summary>
        private void SubscribeToSettingsChanges(Settings settings)
        {
            // Wraps the settings' PropertyChanged event so that adding and removing the handler follows the
            // subscription; each raise becomes one notification carrying its sender and EventArgs.
            var eventObservable =
                System.Reactive.Linq.Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
                    (h) => { settings.PropertyChanged += h; },
                                            (h) => { settings.PropertyChanged -= h; });

            // Throttle saves only after 4 quiet seconds, so a burst of changes gives one save.
            // ObserveOnDispatcher runs the save on the dispatcher thread, since Throttle emits on
            // a timer thread.
            // The subscription is kept so that Dispose detaches it.
            settingsStreamDisposable = new System.Reactive.Disposables.CompositeDisposable(
                eventObservable.Throttle(TimeSpan.FromSeconds(4)).DistinctUntilChanged().ObserveOnDispatcher().Subscribe(
                    x => { SettingsManager.SaveConfig(settings, true, services.GetService<EventAggregator>()); }));
        }
    }
}
