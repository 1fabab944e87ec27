/*
 * Backs a settings step where the user enters a new port name. CandidateFresh reports whether that
 * name is usable and differs from the stored Settings.Port, and ChangePort applies it. Settings is
 * read from the FocuserViewModel, and that view model's Connect command is run after Port is
 * written. ChangePort disconnects if needed, writes the candidate, reconnects and waits briefly
 * for the connection, holding IsChangingPort true throughout.
 */
using System;
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Shell;
using PluginContracts;
using ReactiveUI;
using Dordetec.Abot.Focuser.Windows.Modern.Infrastructure.Notifications;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    public class WizardSettingsViewModel : ReactiveObject, IDisposable
    {
        public Settings Settings => this.settings;
        private readonly Settings settings;
        private string candidatePortName;
        private bool isChangingPort;
        /// <summary>
        /// Recomputed whenever the candidate or the stored port changes; its value is delivered on
        /// the UI dispatcher.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> candidateFresh;
        private readonly FocuserViewModel focuserViewModel;

        public WizardSettingsViewModel(FocuserViewModel focuserViewModel)
        {
            this.focuserViewModel = focuserViewModel;
            this.settings = focuserViewModel.Settings;
            // Starting from the stored port keeps CandidateFresh false until a different name is
            // entered.
            this.candidatePortName = this.settings.Port;

            var storedPortName = Settings.WhenAnyValue(x => x.Port);

            var candidate = this.WhenAnyValue(x => x.CandidatePortName);

            this.candidateFresh = candidate
                .CombineLatest(storedPortName, IsPortNameFresh)
                .ToProperty(this, x => x.CandidateFresh, scheduler: new DispatcherScheduler(Application.Current.Dispatcher));
        }

        public string CandidatePortName
        {
            get => this.candidatePortName;
            set => this.RaiseAndSetIfChanged(ref this.candidatePortName, value);
        }

        public bool IsChangingPort
        {
            get => this.isChangingPort;
            set => this.RaiseAndSetIfChanged(ref this.isChangingPort, value);
        }

        public bool CandidateFresh => this.candidateFresh.Value;

        /// <summary>
        /// True only for a non-empty name without a slash that PortNameComparer finds different
        /// from the stored one; a candidate equal to the stored port gives false, as does an empty
        /// one.
        /// </summary>
        private static bool IsPortNameFresh(string candidate, string stored)
        {
            var retVal = string.IsNullOrEmpty(candidate) == false && candidate.Contains("/") == false
                                                       && PortNameComparer.Instance.Equals(candidate, stored) == false;

            Trace.WriteLine("Port camprison result: " + retVal);

            return retVal;
        }

        /// <summary>
        /// Being async void, callers cannot await completion, so IsChangingPort is what shows the
        /// operation is running.
        /// </summary>
        public async void ChangePort()
        {
            this.IsChangingPort = true;

            // After Disconnect, the method waits for IsConnected to turn false so Port is not
            // changed while the old connection is still up.
            if (this.focuserViewModel.IsConnected)
            {
                // Disconnect before changing port
                await this.focuserViewModel.Disconnect.Execute();

                // May need to wait for disconnection to complete
                await this.focuserViewModel.WhenAnyValue(vm => vm.IsConnected)
                    .FirstAsync(isConnected => !isConnected);
            }

            this.Settings.Port = this.CandidatePortName;
            
            // Afterwards it waits up to two seconds for IsConnected to become true. On timeout,
            // the fallback Observable.Return(false) ends the wait without an exception, and the
            // result is discarded either way.
            await this.focuserViewModel.Connect.Execute();

            // Check if actually connected
            await this.focuserViewModel.WhenAnyValue(vm => vm.IsConnected)
                .FirstAsync(connected => connected)
                .Timeout(TimeSpan.FromSeconds(2), Observable.Return(false));

            this.IsChangingPort = false;
        }

        #region IDisposable implementation
        private bool disposed;
        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources.
            Dispose(true);

            // Suppress finalization
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
                return;

            if (disposing)
            {
                // Ends the CandidateFresh subscription to the two port observables.
                this.candidateFresh.Dispose();
            }

            this.disposed = true;
        }

        ~WizardSettingsViewModel()
        {
            // From the finalizer the helper is not disposed; only the flag is set.
            this.Dispose(false);
        }
        #endregion
    }
}
