/*
 * Feeds WiX bootstrapper engine callbacks into bindable progress bars and status texts for the
 * progress screen. The constructor subscribes to InstallerEvent messages from the event aggregator
 * and attaches one handler per engine event. Every handler except the Error one first passes
 * ea.Result through CancelCallback, then logs through engine.Log and updates properties.
 * CancelCallback shares autoResetEvent and the IsPausing and IsCancelling flags with the
 * InstallerEvent subscription. A Cancelling message therefore halts the engine at its next
 * callback until a Cancelled message releases it and decides whether that callback, and every
 * later one, returns Cancel.
 */
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Newtonsoft.Json;
using Dordetec.Abot.EventAggregator;
using System;
using System.Threading;
using System.Windows;

namespace InstallerUI
{
    public class ProgressControlViewModel : BindableBase
    {
        private Engine engine;

        /// <summary>
        /// Chooses install or uninstall wording in every message. The initializer is always
        /// overwritten by the constructor argument.
        /// </summary>
        private bool isInstallingApp = true;
        /// <summary>
        /// Milliseconds that CancelCallback waits when not pausing. With 1, each engine callback is
        /// delayed by about 1 ms once the initial signal has been consumed.
        /// </summary>
        public int timeout = 1;
        private string currentAcquiringName;
        private string currentPackageName;
        private EventAggregator eventAggregator;
        /// <summary>
        /// The Cancelling message resets this event so paused callbacks block. The Cancelled
        /// message sets it again, releasing one waiting callback.
        /// </summary>
        private AutoResetEvent autoResetEvent;

        private int LocalProgressValue;
        private int GlobalProgressValue;
        private string CurrentPackageValue;
        private string LocalProgressMessageValue;
        private string GlobalProgressMessageValue;
        private string MsiMessageValue;
        private string CurrentPackageAcquiredValue;
        private string CurrentPackageInstalledValue;
        private bool IsPausingValue;
        private bool IsCancellingValue;
        private bool LocalProgressIsIndeterminateValue;

        public ProgressControlViewModel(BootstrapperApplication bootstrapper, BootstrapperApplicationData data, Engine engine, bool isInstallingApp, EventAggregator eventAggregator)
        {
            this.engine = engine;
            this.isInstallingApp = isInstallingApp;
            this.IsPausing = false;
            this.IsCancelling = false;

            this.eventAggregator = eventAggregator;

            // Created signalled, so the first non-paused wait returns at once and auto-resets the
            // event. Later non-paused waits then run the full timeout.
            this.autoResetEvent = new AutoResetEvent(true);
            this.autoResetEvent.Set();

            LocalProgressIsIndeterminate = true;
            MsiMessage = "This may take a while...";

            eventAggregator.GetEventStream<InstallerEvent>().Subscribe(
                (m) =>
                {
                    // Only Cancelling and Cancelled are handled; all other InstallerEventType
                    // values fall through and change nothing.
                    switch (m.Type)
                    {
                        // Cancelling pauses rather than cancels. IsCancelling is cleared and the
                        // event reset, so the next CancelCallback waits with no timeout until a
                        // decision arrives.
                        case InstallerEventType.Cancelling:
                            {
                                IsPausing = true;
                                IsCancelling = false;
                                this.autoResetEvent.Reset();
                                break;
                            }

                        // m.Value carries the decision. True makes every later CancelCallback
                        // return Result.Cancel, false lets the engine continue. Set releases the
                        // callback blocked in WaitOne.
                        case InstallerEventType.Cancelled:
                            {
                                IsPausing = false;
                                IsCancelling = m.Value;
                                this.autoResetEvent.Set();
                                break;
                            }
                    }
                }
            );

            // Initial texts shown before the engine raises any callback.
            if (this.isInstallingApp)
            {
                GlobalProgressMessage = "Installing product";
                LocalProgressMessage = "Preparing installation";
            }
            else
            {
                GlobalProgressMessage = "Uninstalling product";
                LocalProgressMessage = "Preparing deinstallation";
            }

            // The whole-run percentage drives the global bar, e.g. OverallPercentage 40 sets
            // GlobalProgress to 40.
            bootstrapper.Progress += delegate (object _, ProgressEventArgs ea)
            {
                // Writing the gate's result back to ea.Result is how cancel or error reaches the
                // engine; otherwise the engine's own proposed result is kept.
                ea.Result = CancelCallback(ea.Result);
                LogEvent(string.Format("Progress: {0} {1}", ea.OverallPercentage, ea.ProgressPercentage));
                GlobalProgress = ea.OverallPercentage;
            };

            bootstrapper.DetectMsiFeature += delegate (object _, DetectMsiFeatureEventArgs ea)
            {
                ea.Result = CancelCallback(ea.Result);
                LogEvent(string.Format("DetectMsiFeature: {0} {1}", ea.PackageId, ea.FeatureId));
            };

            // Each cached package resets the local bar to 0 and stores its display name in
            // CurrentPackageAcquired, which the acquire handlers below reuse in their texts.
            bootstrapper.CachePackageBegin += delegate (object _, CachePackageBeginEventArgs ea)
            {
                ea.Result = CancelCallback(ea.Result);
                CurrentPackageAcquired = GetPackageName(data, ea.PackageId);
                var message = string.Format("Downloading package '{0}'", CurrentPackageAcquired);
                LogEvent("ProgressCachePackageBegin: " + message);
                GlobalProgressMessage = "Downloading packages...";
                LocalProgressMessage = message;
                LocalProgress = 0;
            };

            bootstrapper.CacheAcquireBegin += delegate (object _, CacheAcquireBeginEventArgs ea)
            {
                ea.Result = CancelCallback(ea.Result);
                var message = string.Format("Acquiring package {0}", CurrentPackageAcquired);
                LogEvent("ProgressCacheAcquireBegin: " + message);
                LocalProgressMessage = message;
            };

            // The local bar follows the acquire percentage; 55 gives "Acquiring package X: 55%"
            // and LocalProgress 55.
            bootstrapper.CacheAcquireProgress += delegate (object _, CacheAcquireProgressEventArgs ea)
            {
                ea.Result = CancelCallback(ea.Result);
                int percentage = ea.OverallPercentage;
                var message = string.Format("Acquiring package {0}: {1}%", CurrentPackageAcquired, percentage);
                LogEvent("ProgressCacheAcquireProgress: " + message);
                LocalProgressMessage = message;
                LocalProgress = percentage;
            };
            // Completion pins the local bar to 100. The message uses the name stored at
            // CachePackageBegin, not the id given here.
            bootstrapper.CacheAcquireComplete += delegate (object _, CacheAcquireCompleteEventArgs ea)
            {
                ea.Result = CancelCallback(ea.Result);
                currentAcquiringName = GetPackageName(data, ea.PackageOrContainerId);
                var message = string.Format("Acquiring package {0} completed", CurrentPackageAcquired);
                LogEvent("ProgressCacheAcquireComplete: " + message);
                LocalProgressMessage = message;
                LocalProgress = 100;
            };

            bootstrapper.CachePackageComplete += delegate (object _, CachePackageCompleteEventArgs ea)
            {
                ea.Result = CancelCallback(ea.Result);
                currentPackageName = GetPackageName(data, ea.PackageId);
                var msg = string.Format("Downloading '{0}' completed", currentPackageName);
                LogEvent("ProgressCachePackageComplete: " + msg);
                // Only the product package changes the global text, so finishing any other package
                // leaves "Downloading packages..." in place.
                if (ea.PackageId == "ProductPackage")
                {
                    GlobalProgressMessage = "Downloading packages completed";
                }
            };

            // Stores the executing package's name for the completion message and restarts the
            // local bar at 0.
            bootstrapper.ExecutePackageBegin += delegate (object _, ExecutePackageBeginEventArgs ea)
            {
                ea.Result = CancelCallback(ea.Result);
                CurrentPackageInstalled = GetPackageName(data, ea.PackageId);
                var message = string.Format("{0} installation started", CurrentPackageInstalled);
                LogEvent("ProgressExecutePackageBegin: " + message);
                if (this.isInstallingApp)
                {
                    GlobalProgressMessage = "Installing packages...";
                    LocalProgressMessage = string.Format("Installing {0} components", CurrentPackageInstalled);
                }
                else
                {
                    GlobalProgressMessage = "Uninstalling packages...";
                    LocalProgressMessage = string.Format("Uninstalling {0} components", CurrentPackageInstalled);
                }
                LocalProgress = 0;

                // Packages other than "ProductPackage" get an indeterminate bar with the generic
                // wait text. Only the product package switches the bar to determinate, so the
                // ExecuteProgress percentages apply to it.
                if (ea.PackageId != "ProductPackage")
                {
                    LocalProgressIsIndeterminate = true;
                    MsiMessage = "This may take a while...";
                }
                else
                {
                    LocalProgressIsIndeterminate = false;
                }
            };

            // Locked files are only logged as a comma-separated list. ea.Result changes only
            // through CancelCallback, so no prompt is shown here.
            bootstrapper.ExecuteFilesInUse += delegate (object _, ExecuteFilesInUseEventArgs ea)
            {
                ea.Result = CancelCallback(ea.Result);
                LogEvent("ProgressExecuteFilesInUse: " + string.Join(", ", ea.Files));
            };

            // The per-package percentage drives the local bar, while GlobalProgress is left to the
            // Progress handler.
            bootstrapper.ExecuteProgress += delegate (object _, ExecuteProgressEventArgs ea)
            {
                ea.Result = CancelCallback(ea.Result);
                var msg = string.Format("ExecuteProgress {0} - {1}, Pausing: {2}, Cancelling: {3}", ea.OverallPercentage, ea.ProgressPercentage, this.IsPausing, this.IsCancelling);
                LogEvent("ProgressExecuteProgress: " + msg);

                LocalProgress = ea.ProgressPercentage;
            };

            // Marks the package finished by setting the local bar to 100. The global text changes
            // only for the product package.
            bootstrapper.ExecutePackageComplete += delegate (object _, ExecutePackageCompleteEventArgs ea)
            {
                ea.Result = CancelCallback(ea.Result);
                var message = string.Format("Execute {0} complete", CurrentPackageInstalled);
                LogEvent("ProgressExecutePackageComplete: " + message);

                if (this.isInstallingApp)
                {
                    if (ea.PackageId == "ProductPackage")
                    {
                        GlobalProgressMessage = "Installing packages completed";
                    }
                    LocalProgressMessage = string.Format("Installing {0} completed", CurrentPackageInstalled);
                }
                else
                {
                    if (ea.PackageId == "ProductPackage")
                    {
                        GlobalProgressMessage = "Uninstalling packages completed";
                    }
                    LocalProgressMessage = string.Format("Uninstalling {0} completed", CurrentPackageInstalled);
                }
                LocalProgress = 100;
            };

            // Forces both bars to 100 at the end of apply, whatever percentages were last
            // reported.
            bootstrapper.ApplyComplete += delegate (object _, ApplyCompleteEventArgs ea)
            {
                ea.Result = CancelCallback(ea.Result);
                LocalProgress = 100;
                GlobalProgress = 100;
            };

            bootstrapper.ExecuteMsiMessage += delegate (object _, ExecuteMsiMessageEventArgs ea)
            {
                ea.Result = CancelCallback(ea.Result);
                LogEvent(string.Format("ExecuteMsiMessage: {0} {1} {2}", ea.PackageId, ea.Message, ea.MessageType));
                // Only ActionStart and ActionData messages whose text begins with "Action" replace
                // MsiMessage. Other MSI messages are only logged.
                if (ea.MessageType == InstallMessage.ActionData || ea.MessageType == InstallMessage.ActionStart)
                {
                    if (ea.Message.StartsWith("Action"))
                    {
                        MsiMessage = ea.Message;
                    }
                }
            };

            // Errors are only logged and not passed through CancelCallback, so ea.Result keeps the
            // engine's value and a pause does not block here.
            bootstrapper.Error += delegate (object _, ErrorEventArgs ea)
            {
                LogEvent("ProgressError: " + ea.ErrorMessage.ToString());
            };
        }

        public int LocalProgress
        {
            get { return this.LocalProgressValue; }
            set { OnPropertyChanged("LocalProgress"); this.SetProperty(ref this.LocalProgressValue, value); }
        }

        public int GlobalProgress
        {
            get { return this.GlobalProgressValue; }
            set { OnPropertyChanged("GlobalProgress"); this.SetProperty(ref this.GlobalProgressValue, value); }
        }

        public string CurrentPackage
        {
            get { return this.CurrentPackageValue; }
            set { OnPropertyChanged("CurrentPackage"); this.SetProperty(ref this.CurrentPackageValue, value); }
        }

        public string LocalProgressMessage
        {
            get { return this.LocalProgressMessageValue; }
            set { OnPropertyChanged("LocalProgressMessage"); this.SetProperty(ref this.LocalProgressMessageValue, value); }
        }

        public string GlobalProgressMessage
        {
            get { return this.GlobalProgressMessageValue; }
            set { OnPropertyChanged("GlobalProgressMessage"); this.SetProperty(ref this.GlobalProgressMessageValue, value); }
        }

        public string MsiMessage
        {
            get { return this.MsiMessageValue; }
            set { OnPropertyChanged("MsiMessage"); this.SetProperty(ref this.MsiMessageValue, value); }
        }

        public string CurrentPackageAcquired
        {
            get { return this.CurrentPackageAcquiredValue; }
            set { OnPropertyChanged("CurrentPackageAcquired"); this.SetProperty(ref this.CurrentPackageAcquiredValue, value); }
        }

        public string CurrentPackageInstalled
        {
            get { return this.CurrentPackageInstalledValue; }
            set { OnPropertyChanged("CurrentPackageInstalled"); this.SetProperty(ref this.CurrentPackageInstalledValue, value); }
        }

        public bool IsPausing
        {
            get { return this.IsPausingValue; }
            set { SetProperty(ref this.IsPausingValue, value); OnPropertyChanged("IsPausing"); }
        }

        public bool IsCancelling
        {
            get { return this.IsCancellingValue; }
            set { OnPropertyChanged("IsCancelling"); this.SetProperty(ref this.IsCancellingValue, value); }
        }

        public bool LocalProgressIsIndeterminate
        {
            get { return this.LocalProgressIsIndeterminateValue; }
            set { OnPropertyChanged("LocalProgressIsIndeterminate"); this.SetProperty(ref this.LocalProgressIsIndeterminateValue, value); }
        }

        /// <summary>
        /// Linear search of the bundle's package list; returns the first matching DisplayName. An
        /// unknown id yields an empty string, e.g. "Downloading package ''".
        /// </summary>
        public string GetPackageName(BootstrapperApplicationData data, string packageId)
        {
            foreach (var p in data.Data.Packages)
            {
                if (p.Id == packageId)
                {
                    return p.DisplayName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Every id except the literal "ProductPackage" counts as a prerequisite, the same split
        /// the execute handlers use for the indeterminate bar.
        /// </summary>
        public bool IsPrerequisite(string packageId)
        {
            return packageId != "ProductPackage";
        }

        /// <summary>
        /// With arguments, the event args are serialized to JSON after the name. The calls here
        /// pass only a name, so messages take the plain "ProgressEVENT: name" form.
        /// </summary>
        private void LogEvent(string eventName, EventArgs arguments = null)
        {
            engine.Log(LogLevel.Verbose,
                (arguments != null) ?
                    string.Format("ProgressEVENT: {0} ({1})", eventName, JsonConvert.SerializeObject(arguments)) :
                    string.Format("ProgressEVENT: {0}", eventName));
        }

        /// <summary>
        /// Runs on the thread that raised the engine event and can hold that thread. Returns input
        /// unchanged unless a cancel decision is pending, in which case it returns Result.Cancel,
        /// or the wait throws, in which case it returns Result.Error.
        /// </summary>
        private Result CancelCallback(Result input)
        {
            var result = input;
            try
            {
                // While pausing, the wait has no timeout, so the engine stays at this callback
                // until the Cancelled message calls Set.
                if(IsPausing)
                {
                    this.autoResetEvent.WaitOne();
                }
                else
                {
                    // The boolean result is ignored; this only delays the callback by up to
                    // timeout milliseconds.
                    this.autoResetEvent.WaitOne(timeout);
                }

                // Checked after the wait, so a decision delivered while paused applies to the very
                // callback that was blocked.
                if (IsCancelling)
                {
                    result = Result.Cancel;
                }
            }
            catch (Exception e)
            {
                // Any wait failure is logged and turned into Result.Error for the engine.
                LogEvent(e.ToString());
                return Result.Error;
            }
            return result;
        }
    }
}
