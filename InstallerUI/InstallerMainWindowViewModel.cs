/*
 * Drives a WiX bootstrapper's main window. It listens to the engine's detect, plan and apply
 * events, keeps the resulting installation state in bindable flags, and swaps CurrentViewModel
 * between page view models as the run moves on. Control runs in a chain: the DetectComplete
 * handler sets State and picks the first page, or plans automatically when there is no full UI. A
 * user command then calls engine.Plan, PlanComplete calls Apply, and ApplyComplete appends the
 * package logs to one combined file and shows a success, cancellation or error page. Child pages
 * report back through a shared event aggregator, and command availability is recomputed from
 * Installing, State, CanProceed, ShowingLicenses, IsFailed and HasBeenCancelled whenever their
 * setters re-raise CanExecuteChanged.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Newtonsoft.Json;
using Dordetec.Abot.EventAggregator;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace InstallerUI
{
	/// <summary>
	/// MEF exports the class with a NonShared policy, so every import gets its own instance. The
	/// importing constructor below receives the bootstrapper and engine from the container, and all
	/// of the engine-event wiring happens inside that constructor.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class InstallerMainWindowViewModel
          : BindableBase
          {
            /// <summary>
            /// Source of every engine event handled here. Its Command.Action and Command.Display
            /// decide which page the DetectComplete handler opens, and whether planning, applying
            /// and closing happen without any user input.
            /// </summary>
            public BootstrapperApplication bootstrapper;
            /// <summary>
            /// Created fresh in the constructor and filled with the bundle's manufacturer and
            /// version. The same instance is handed to the setup, license, modify, repair and
            /// progress pages, so they all see these values.
            /// </summary>
            public BootstrapperApplicationData bootstrapperData;
            /// <summary>
            /// Used to plan and apply, to write verbose log lines through LogEvent, and to read and
            /// write bundle variables such as BundleName, InstallFolder and the Install* feature
            /// flags.
            /// </summary>
            public Engine engine;
            /// <summary>
            /// Created and subscribed to in the constructor, then passed to the setup and progress
            /// pages. CancelInstaller publishes the user's cancel decision on it.
            /// </summary>
            public EventAggregator eventAggregator;
            /// <summary>
            /// Names of engine string variables whose values are log file paths. WixBundleLog is
            /// added in the constructor, and PlanPackageComplete adds a normal and a rollback name
            /// for each planned package. CopyLogs walks the list in this order.
            /// </summary>
            private List<string> logVariables = new List<string>();
            /// <summary>
            /// Last Error event received from the engine, or null if none arrived; LoadErrorControl
            /// hands it to the error page.
            /// </summary>
            private Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs installerError;
            /// <summary>
            /// This is a field import, so MEF fills it only after the importing constructor
            /// returns. The constructor therefore touches it only inside event lambdas, which run
            /// later, never in its own body.
            /// </summary>
            [Import]
            IUIInteractionService interactionService;
            /// <summary>
            /// File name of the combined log that CopyLogs appends to and that ViewLog and SendLog
            /// open.
            /// </summary>
            private string installerLog;
            /// <summary>
            /// Full path of that combined log, under the Temp folder of the user's local
            /// application data folder.
            /// </summary>
            private string logPath;
            /// <summary>
            /// Read from BundleManufacturer and BundleName in the constructor; the only use of this
            /// field and the next is building appPathPrefix.
            /// </summary>
            private string manufacturer;
            private string productName;
            /// <summary>
            /// Relative manufacturer\product folder that LaunchApp joins below the install folder.
            /// </summary>
            private string appPathPrefix;
            /// <summary>
            /// Page view model currently shown; each Load*Control method replaces it with a new
            /// instance.
            /// </summary>
            private BindableBase _currentViewModel;
            /// <summary>
            /// Backing commands built in the constructor. Their CanExecute predicates read State,
            /// Installing and the flags below, and several of those flags' setters call
            /// RaiseCanExecuteChanged on them.
            /// </summary>
            private DelegateCommand BackCommandValue;
            private DelegateCommand InstallCommandValue;
            private DelegateCommand UpgradeCommandValue;
            private DelegateCommand UninstallCommandValue;
            private DelegateCommand ModifyCommandValue;
            private DelegateCommand RepairCommandValue;
            private DelegateCommand LaunchCommandValue;
            private DelegateCommand ViewLogCommandValue;
            private DelegateCommand SendLogCommandValue;
            private DelegateCommand CancelCommandValue;
            private DelegateCommand ExitCommandValue;
            private DelegateCommand CloseInstallerCommandValue;
            /// <summary>
            /// Enabled flags the view binds to separately from the commands' CanExecute. The engine
            /// event handlers and Load*Control methods set them directly.
            /// </summary>
            private bool BackEnabledValue = false;
            private bool InstallEnabledValue = false;
            private bool UpgradeEnabledValue = false;
            private bool ModifyEnabledValue = false;
            private bool RepairEnabledValue = false;
            private bool UninstallEnabledValue = false;
            private bool LaunchEnabledValue = false;
            private bool ViewLogEnabledValue = false;
            private bool SendLogEnabledValue = false;
            private bool CancelEnabledValue = false;
            private bool ExitEnabledValue = false;
            /// <summary>
            /// True when the run puts the product on the machine rather than removing it.
            /// ApplyComplete uses it to choose the success page and to enable Launch, and the
            /// progress and cancellation pages receive it.
            /// </summary>
            private bool IsInstallingAppValue = false;
            /// <summary>
            /// Set from the aggregator's Cancelled events and by CancelInstaller. A true value
            /// turns a finished apply into the cancellation page and keeps Launch disabled.
            /// </summary>
            private bool HasBeenCancelledValue = false;
            /// <summary>
            /// Only ever assigned true in this class, by the Error handler and by a non-zero
            /// ApplyComplete status without cancel, so once a run fails it stays failed.
            /// </summary>
            private bool IsFailedValue = false;
            /// <summary>
            /// True only while the progress page is showing. CloseInstaller uses it to ask for
            /// cancel confirmation instead of exiting at once.
            /// </summary>
            private bool IsInProgressValue = false;   
            /// <summary>
            /// Set by pages through the aggregator's CanProceed event; the Install and Upgrade
            /// predicates require it.
            /// </summary>
            private bool CanProceedValue = false;
            /// <summary>
            /// True while the EULA or third-party page is showing; the Back predicate requires it.
            /// </summary>
            private bool ShowingLicensesValue = false;
            /// <summary>
            /// Filled by DetectBegin and read by the DetectComplete handler to pick State, the
            /// initial enabled buttons and IsInstallingApp.
            /// </summary>
            private bool IsInstalledValue = false;
            /// <summary>
            /// Holds the enum's default value until the DetectComplete handler sets DetectedPresent
            /// or DetectedAbsent; ApplyComplete moves it to Completed.
            /// </summary>
            private InstallationState StateValue;
            /// <summary>
            /// Accumulated on the UI thread from DetectRelatedBundle; once one related bundle
            /// reports a downgrade it stays true.
            /// </summary>
            private bool DowngradeValue = false;
            /// <summary>
            /// True from ApplyBegin until ApplyComplete's UI-thread callback. While it is set,
            /// Cancel and the progress-page command become available and every other
            /// state-dependent command is disabled.
            /// </summary>
            private bool InstallingValue = false;
          /// <summary>
          /// Label of the install button. The DetectRelatedMsiPackage handler switches it to
          /// "Upgrade" on a major upgrade of the product package.
          /// </summary>
          private string installButtonText = "Install";

          /// <summary>
          /// Wires everything in a fixed order: log names, aggregator subscription, bundle
          /// variables, commands, then engine event handlers. The commands must exist before any
          /// property whose setter calls RaiseCanExecuteChanged is assigned. IsInProgress is the
          /// only property set earlier, and its setter only notifies.
          /// </summary>
          [ImportingConstructor]
          public InstallerMainWindowViewModel(
          BootstrapperApplication bootstrapper,
          Engine engine)
          {
              this.bootstrapper = bootstrapper;
              this.engine = engine;
              this.bootstrapperData = new BootstrapperApplicationData();
              this.IsInProgress = false;

              //Log Variables
              logVariables.Add("WixBundleLog");
              // The log name carries the start time with a 24-hour "HH" field, so runs on the same
              // day get different names unless they start in the same second.
              installerLog = "SteelGoInstaller_" + (DateTime.Now.ToString("yyyyMMdd_HHmmss")) + "_log.txt";
              // CopyLogs creates this file on its first append, but the Temp folder in the path
              // must already exist.
              logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", installerLog);

              //Event aggregator publish/subscribe
              eventAggregator = new EventAggregator();
              // Messages from the pages drive state here. Cancelled and CanProceed copy their
              // Value into the matching property, while ShowEULA and ShowThirdParty switch pages.
              // Any other event type, such as the Cancelling message from CancelInstaller, is
              // ignored by this subscription.
              eventAggregator.GetEventStream<InstallerEvent>()
            .Subscribe((m) =>
            {
                if (m.Type == InstallerEventType.Cancelled)
                {
                    this.HasBeenCancelled = m.Value;
                }
                if (m.Type == InstallerEventType.CanProceed)
                {
                    this.CanProceed = m.Value;
                }
                if (m.Type == InstallerEventType.ShowEULA)
                {
                    this.LoadEulaControl();
                }
                if (m.Type == InstallerEventType.ShowThirdParty)
                {
                    this.LoadThirdPartyControl();
                }
            });

              // Bundle variables are read once, at construction. The manufacturer is read twice:
              // into the shared data and into the field used for the launch path.
              bootstrapperData.Data.Manufacturer = this.engine.StringVariables["BundleManufacturer"];
              bootstrapperData.Data.Version = this.engine.StringVariables["BundleVersion"];
              manufacturer = this.engine.StringVariables["BundleManufacturer"];
              productName = this.engine.StringVariables["BundleName"];
              // For manufacturer M and product P this is "M\P", which LaunchApp later joins as
              // InstallFolder\M\P\client\<exe>.
              appPathPrefix = Path.Combine(manufacturer, productName);

              // Back returns from a license page to the setup page, so it needs a fresh install
              // (DetectedAbsent) and ShowingLicenses.
              BackCommandValue = new DelegateCommand(
              () => this.LoadSetupControl(),
              () => !this.Installing && this.State == InstallationState.DetectedAbsent && this.ShowingLicenses);

              // Install needs the product absent and the setup page to have reported CanProceed;
              // Upgrade below has the same rule for a product already present.
              InstallCommandValue = new DelegateCommand(
              () => this.Install(),
              () => !this.Installing && this.State == InstallationState.DetectedAbsent && this.CanProceed);

              UpgradeCommandValue = new DelegateCommand(
              () => this.Upgrade(),
              () => !this.Installing && this.State == InstallationState.DetectedPresent && this.CanProceed);

              // Uninstall, Modify and Repair only need the product present and no apply running.
              UninstallCommandValue = new DelegateCommand(
              () => this.Uninstall(),
              () => !this.Installing && this.State == InstallationState.DetectedPresent);

              ModifyCommandValue = new DelegateCommand(
              () => this.Modify(),
              () => !this.Installing && this.State == InstallationState.DetectedPresent);

              RepairCommandValue = new DelegateCommand(
              () => this.Repair(),
              () => !this.Installing && this.State == InstallationState.DetectedPresent);

              // Launch is offered only after a completed run that the user did not cancel.
              LaunchCommandValue = new DelegateCommand(
              () => this.LaunchApp(),
              () => !this.Installing && !this.HasBeenCancelled && this.State == InstallationState.Completed);

              // ViewLog and Exit need only that no apply is running; SendLog also needs IsFailed.
              ViewLogCommandValue = new DelegateCommand(
              () => this.ViewLog(),
              () => !this.Installing);

              SendLogCommandValue = new DelegateCommand(
              () => this.SendLog(),
              () => !this.Installing && this.IsFailed);

              // Cancel is the one action command that is available only while applying.
              CancelCommandValue = new DelegateCommand(
              () => this.CancelInstaller(),
              () => this.Installing);

              ExitCommandValue = new DelegateCommand(
              () => this.CloseInstaller(),
              () => !this.Installing);

              // Always executable; CloseInstaller itself asks for confirmation when the progress
              // page is up.
              CloseInstallerCommandValue = new DelegateCommand(
              () => this.CloseInstaller(),
              () => true);

              // Page commands mirror the action rules. Setup is for an absent product; modify,
              // repair and uninstall pages are for a present one. Progress is shown while
              // applying, success pages after completion, and error and cancel pages at any time.
              LoadSetupControlCommand = new DelegateCommand(
              () => this.LoadSetupControl(),
              () => !this.Installing && this.State == InstallationState.DetectedAbsent);

              LoadModifyControlCommand = new DelegateCommand(
              () => this.LoadModifyControl(),
              () => !this.Installing && this.State == InstallationState.DetectedPresent);

              LoadRepairControlCommand = new DelegateCommand(
              () => this.LoadRepairControl(),
              () => !this.Installing && this.State == InstallationState.DetectedPresent);

              LoadProgressControlCommand = new DelegateCommand(
              () => this.LoadProgressControl(),
              () => this.Installing);

              LoadErrorControlCommand = new DelegateCommand(
              () => this.LoadErrorControl(),
              () => true);

              LoadCancelControlCommand = new DelegateCommand(
              () => this.LoadCancelControl(),
              () => true);

              LoadInstallationSuccessControlCommand = new DelegateCommand(
              () => this.LoadInstallationSuccessControl(),
              () => !this.Installing && this.State == InstallationState.Completed);

              LoadDeinstallationControlCommand = new DelegateCommand(
              () => this.LoadDeinstallationControl(),
              () => !this.Installing && this.State == InstallationState.DetectedPresent);

              LoadDeinstallationSuccessControlCommand = new DelegateCommand(
              () => this.LoadDeinstallationSuccessControl(),
              () => !this.Installing && this.State == InstallationState.Completed);

              // Reports whether this bundle is already installed. The value is stored without
              // marshalling and read later by the DetectComplete handler.
              bootstrapper.DetectBegin += (_, ea) =>
              {
                  this.LogEvent("DetectBegin", ea);
                  this.IsInstalled = ea.Installed;
              };
              // Logs each related bundle found during detect; the version logged last is this
              // bundle's own, for comparison.
              bootstrapper.DetectRelatedBundle += (_, ea) =>
              {
                  this.LogEvent("DetectRelatedBundle", ea);
                  this.LogEvent("DetectRelatedBundle, product code: " + ea.ProductCode);
                  this.LogEvent("DetectRelatedBundle, version: " + ea.Version);
                  this.LogEvent("DetectRelatedBundle, operation: " + ea.Operation);
                  this.LogEvent("DetectRelatedBundle, bundle version: " + bootstrapperData.Data.Version);
                  
                interactionService.RunOnUIThread(() =>
                {
                    // The or-assignment keeps an earlier downgrade report, so related bundles with
                    // other operations cannot clear it.
                    this.Downgrade |= (ea.Operation == RelatedOperation.Downgrade);
                });
            };
              // Only the package with id ProductPackage is handled. Its features are copied into
              // engine variables by DetectRelatedMsiPackageHandler, and a major upgrade relabels
              // the install button.
              bootstrapper.DetectRelatedMsiPackage += (sender, ea) =>
              {
                  if (ea.PackageId == "ProductPackage")
                  {
                      this.DetectRelatedMsiPackageHandler(sender, ea);
                      if (ea.Operation == RelatedOperation.MajorUpgrade)
                      {
                          // Only the label changes; InstallCommand still plans
                          // LaunchAction.Install, and UpgradeCommand remains a separate command.
                          this.InstallButtonText = "Upgrade";
                      }
                  }
              };
              bootstrapper.DetectComplete += (sender, ea) =>
              {
                  this.LogEvent("DetectComplete");
                  // DetectComplete runs first, so in a run without the full UI a plan may already
                  // be queued before the flags below are set.
                  this.DetectComplete(sender, ea);
                  // Initial buttons follow detect only. Install is on when nothing is installed,
                  // Uninstall when it is, and Exit always; the log and Launch buttons stay off
                  // until an apply completes.
                  this.InstallEnabled = !this.IsInstalled;
                  this.UninstallEnabled = this.IsInstalled;
                  this.LaunchEnabled = false;
                  this.CancelEnabled = false;
                  this.ExitEnabled = true;
                  this.ViewLogEnabled = false;
                  this.SendLogEnabled = false;
                  // A run counts as installing the app when detect found nothing (Modify and Repair
                  // set it too, so they are not worded as a removal). After the
                  // apply, this flag chooses between the install and uninstall success pages and
                  // decides whether Launch is offered.
                  this.IsInstallingApp = !this.IsInstalled;
                  interactionService.RunOnUIThread(() =>
                  {
                      // State is assigned on the UI thread because its setter raises
                      // CanExecuteChanged on commands bound to the view.
                      this.State = this.IsInstalled ? InstallationState.DetectedPresent : InstallationState.DetectedAbsent;
                      // The first page depends on the command-line action. A plain Install on a
                      // machine that already has the bundle opens the uninstall page, not setup.
                      // Modify and Repair open their own pages, and any other action, Layout for
                      // instance, leaves the page unchanged.
                      if (this.bootstrapper.Command.Action == LaunchAction.Install)
                      {
                          if (this.State == InstallationState.DetectedAbsent)
                          {
                              this.LoadSetupControl();
                          }
                          else
                          {
                              this.LoadDeinstallationControl();
                          }
                      }
                      else  
                      {
                          // ModifyEnabled and RepairEnabled are only switched on here, when the
                          // bundle was launched with that action.
                          if (this.bootstrapper.Command.Action == LaunchAction.Modify)
                          {
                              ModifyEnabled = true;
                              this.LoadModifyControl();
                          }
                          else if (this.bootstrapper.Command.Action == LaunchAction.Repair)
                          {
                              RepairEnabled = true;
                              this.LoadRepairControl();
                          }
                          else if (this.bootstrapper.Command.Action == LaunchAction.Uninstall)
                          {
                              this.LoadDeinstallationControl();
                          }
                      }
                  });
              };
              // Logs the plan result, then continues the chain that Install, Upgrade, Repair,
              // Modify, Uninstall or the automatic plan started.
              bootstrapper.PlanComplete += (_, ea) =>
              {
                  this.LogEvent("PlanComplete", ea);

                  // A negative status means planning failed. Apply is then never called, so no
                  // further apply events follow this plan, and a run without the full UI closes
                  // here.
                  if (ea.Status >= 0)
                  {
                      // Apply gets the main window handle as its parent window; the ApplyBegin
                      // handler fires next.
                      this.engine.Apply(this.interactionService.GetMainWindowHandle());
                  }
                  else if (bootstrapper.Command.Display != Display.Full)
                  {
                      this.interactionService.CloseUIAndExit();
                  }
              };
              // WiX keeps each package's log and rollback log paths in variables named after the
              // package id. Package "ProductPackage", for example, adds
              // "WixBundleLog_ProductPackage" and "WixBundleRollbackLog_ProductPackage". CopyLogs
              // skips names the engine never set.
              bootstrapper.PlanPackageComplete += (_, ea) =>
              {
                  this.logVariables.Add("WixBundleLog_" + ea.PackageId);
                  this.logVariables.Add("WixBundleRollbackLog_" + ea.PackageId);
              };
              // From here until ApplyComplete, Cancel is the only main button left enabled, and
              // setting Installing makes the command predicates agree.
              bootstrapper.ApplyBegin += (_, ea) =>
              {
                  this.LogEvent("ApplyBegin");
                  this.Installing = true;
                  this.InstallEnabled = false;
                  this.UninstallEnabled = false;
                  this.CancelEnabled = true;
                  this.ExitEnabled = false;
                  this.BackEnabled = false;
                  interactionService.RunOnUIThread(() =>
                  {
                      this.LoadProgressControl(); //Open progress control right away for uninstall and repair
                  });
              };
              // These cache, execute and progress events are subscribed with empty bodies, so the
              // engine keeps its default result for each of them.
              bootstrapper.CacheAcquireBegin += (_, ea) =>
              {
              };
              bootstrapper.CacheAcquireProgress += (_, ea) =>
              {
              };
              bootstrapper.CacheAcquireComplete += (_, ea) =>
              {
              };
              bootstrapper.CachePackageBegin += (_, ea) =>
              {
              };
              bootstrapper.CachePackageComplete += (_, ea) =>
              {
              };
              bootstrapper.ExecutePackageBegin += (_, ea) =>
              {
              };
              bootstrapper.ExecuteFilesInUse += (_, ea) =>
              {
              };
              bootstrapper.ExecutePackageComplete += (_, ea) =>
              {
              };
              bootstrapper.ExecuteProgress += (_, ea) =>
              {
              };
              // Ends every apply, whatever the outcome. The log buttons become available, and
              // Install, Uninstall, Cancel and Back are switched off before the final page is
              // chosen.
              bootstrapper.ApplyComplete += (_, ea) =>
              {
                  this.LogEvent("Main Apply Complete: " + ea.Result);
                  this.ViewLogEnabled = true;
                  this.SendLogEnabled = false;
                  this.InstallEnabled = false;
                  this.UninstallEnabled = false;
                  this.ExitEnabled = true;
                  this.CancelEnabled = false;
                  this.BackEnabled = false;
                  // Any non-zero status counts as a failure. That includes success codes such as a
                  // required restart. A cancel the user confirmed ends with ERROR_INSTALL_USEREXIT,
                  // which leads to the cancellation page, not the error page.
                  if (ea.Status != 0 && !this.HasBeenCancelled)
                  {
                      this.IsFailed = true;
                  }
                  // On the UI thread the package logs are appended to the combined log before a
                  // page is shown, so the error page and View Log see the full text. Then
                  // Installing is cleared and State becomes Completed, which re-enables the
                  // after-run commands.
                  interactionService.RunOnUIThread(() =>
                {
                    CopyLogs();
                    this.Installing = false;
                    this.State = InstallationState.Completed;
                    // How the page is chosen: an Error event, or a non-zero status without cancel,
                    // leads to the error page. A confirmed cancel leads to the cancellation page.
                    // Otherwise IsInstallingApp picks install success (fresh install, modify,
                    // repair) or uninstall success.
                    if (!this.IsFailed)
                    {
                        // True only for a successful install-type run; an uninstall or a cancelled
                        // run leaves Launch off.
                        this.LaunchEnabled = this.IsInstallingApp && !this.HasBeenCancelled;

                        if (this.HasBeenCancelled)
                        {
                            this.LoadCancelControl();
                        }
                        else if (this.IsInstallingApp)
                        {
                            this.LoadInstallationSuccessControl();
                        }
                        else
                        {
                            this.LoadDeinstallationSuccessControl();
                        }
                    }
                    else
                    {
                        this.SendLogEnabled = true;
                        this.LoadErrorControl();
                    }
                });
                  // Without the full UI nobody can press Exit, so the process is told to close as
                  // soon as the apply ends.
                  if (bootstrapper.Command.Display != Display.Full)
                  {
                      this.interactionService.CloseUIAndExit();
                  }
              };
              // Any engine error marks the run as failed, keeps its details for the error page and
              // enables the log buttons. Because IsFailed stays true, ApplyComplete later shows
              // the error page even if the final status is 0.
              this.bootstrapper.Error += (_, ea) =>
              {
                  this.LogEvent(String.Format("Error: {0}", ea));
                  this.installerError = ea;
                  this.ViewLogEnabled = true;
                  this.SendLogEnabled = true;
                  this.ExitEnabled = true;
                  this.IsFailed = true;
              };
              // Only Windows Installer messages of type Error are logged here; other message types
              // pass through untouched.
              this.bootstrapper.ExecuteMsiMessage += (_, ea) =>
              {
                  if (ea.MessageType == InstallMessage.Error)
                      this.LogEvent(String.Format("ExecuteMsiMessage Error: {0}", ea.Message));
              };

              // This overrides the default proccessing for ResolveSource. Basicaly - if the EXE is not found locally, assume
              // it exsits online and attempt to download and install
              this.bootstrapper.ResolveSource += (_, ea) =>
              {
                  // When the local file is missing and no download source is given, Result is left
                  // unchanged and the engine handles the missing source in its default way.
                  if (!File.Exists(ea.LocalSource))
                  {
                      if (!string.IsNullOrEmpty(ea.DownloadSource))
                      {
                          ea.Result = Result.Download;
                      }
                  }
              };

          }
          /// <summary>
          /// Page commands, assigned once in the constructor.
          /// </summary>
          public ICommand LoadSetupControlCommand { get; private set; }
          public ICommand LoadModifyControlCommand { get; private set; }
          public ICommand LoadRepairControlCommand { get; private set; }
          public ICommand LoadProgressControlCommand { get; private set; }
          public ICommand LoadErrorControlCommand { get; private set; }
          public ICommand LoadCancelControlCommand { get; private set; }
          public ICommand LoadInstallationSuccessControlCommand { get; private set; }
          public ICommand LoadDeinstallationControlCommand { get; private set; }
          public ICommand LoadDeinstallationSuccessControlCommand { get; private set; }
          /// <summary>
          /// The setter raises the change notice on every assignment, with no equality check, so
          /// the view refreshes its content even if the same instance is assigned again.
          /// </summary>
          public BindableBase CurrentViewModel
          {
              get { return this._currentViewModel; }
              set
              {
                  _currentViewModel = value;
                  OnPropertyChanged("CurrentViewModel");
              }
          }

          /// <summary>
          /// Every Load*Control method builds a new page view model, so per-page state does not
          /// survive a page switch except what lives in bootstrapperData, the engine or the
          /// aggregator. Here Install is enabled only when this is an install run, and Back is off
          /// because setup is the first page.
          /// </summary>
          private void LoadSetupControl()
          {
              this.IsInProgress = false;
              this.ShowingLicenses = false;
              this.BackEnabled = false;
              this.InstallEnabled = this.IsInstallingApp;
              this.CurrentViewModel = new SetupControlViewModel(this.bootstrapper, this.bootstrapperData, this.engine, this.eventAggregator);
          }
          /// <summary>
          /// License pages disable Install and enable Back. Back reloads the setup page, which
          /// restores InstallEnabled from IsInstallingApp.
          /// </summary>
          private void LoadEulaControl()
          {
              this.IsInProgress = false;
              this.ShowingLicenses = true;
              this.BackEnabled = true;
              this.InstallEnabled = false;
              this.CurrentViewModel = new EulaControlViewModel(this.bootstrapper, this.bootstrapperData, this.engine);
          }
          private void LoadThirdPartyControl()
          {
              this.IsInProgress = false;
              this.ShowingLicenses = true;
              this.BackEnabled = true;
              this.InstallEnabled = false;
              this.CurrentViewModel = new ThirdPartyControlViewModel(this.bootstrapper, this.bootstrapperData, this.engine);
          }
          private void LoadModifyControl()
          {
              this.IsInProgress = false;
              this.ShowingLicenses = false;
              this.CurrentViewModel = new ModifyControlViewModel(this.bootstrapper, this.bootstrapperData, this.engine);
          }
          private void LoadRepairControl()
          {
              this.IsInProgress = false;
              this.ShowingLicenses = false;
              this.CurrentViewModel = new RepairControlViewModel(this.bootstrapper, this.bootstrapperData, this.engine);
          }
          /// <summary>
          /// The progress page receives IsInstallingApp and the aggregator, and IsInProgress turns
          /// CloseInstaller into a cancel request while this page is up.
          /// </summary>
          private void LoadProgressControl()
          {
              this.IsInProgress = true;
              this.ShowingLicenses = false;
              this.CurrentViewModel = new ProgressControlViewModel(this.bootstrapper, this.bootstrapperData, this.engine, this.IsInstallingApp, this.eventAggregator);
          }
          private void LoadErrorControl()
          {
              this.IsInProgress = false;
              this.ShowingLicenses = false;
              // installerError is the last engine error (null when none was reported). The error page
              // gets the log name and path so it can point at the combined log.
              this.CurrentViewModel = new ErrorControlViewModel(this.bootstrapper, this.engine, this.installerError, this.installerLog, this.logPath);
          }
          /// <summary>
          /// The cancellation page receives IsInstallingApp along with the bootstrapper and engine.
          /// </summary>
          private void LoadCancelControl()
          {
              this.IsInProgress = false;
              this.ShowingLicenses = false;
              this.CurrentViewModel = new CancellationControlViewModel(this.bootstrapper, this.engine, this.IsInstallingApp);
          }
          private void LoadInstallationSuccessControl()
          {
              this.IsInProgress = false;
              this.ShowingLicenses = false;
              this.CurrentViewModel = new InstallationSuccessControlViewModel(this.bootstrapper, this.engine);
          }
          private void LoadDeinstallationControl()
          {
              this.IsInProgress = false;
              this.ShowingLicenses = false;
              this.CurrentViewModel = new DeinstallationControlViewModel(this.bootstrapper, this.engine);
          }
          private void LoadDeinstallationSuccessControl()
          {
              this.IsInProgress = false;
              this.ShowingLicenses = false;
              this.CurrentViewModel = new DeinstallationSuccessControlViewModel(this.bootstrapper, this.engine);
          }
          /// <summary>
          /// Attaches log-only handlers to many engine events; each writes the event name and,
          /// where passed, the JSON-serialised arguments. Because they are added with +=, they run
          /// alongside the handlers the constructor attached, for example on Error, ResolveSource,
          /// ExecuteFilesInUse and DetectRelatedMsiPackage.
          /// </summary>
          private void SetupEventHandlersForLogging()
        {
            bootstrapper.Startup += (_, ea) =>
            {
                this.LogEvent("Startup");
            };

            bootstrapper.Shutdown += (_, ea) =>
            {
                this.LogEvent("Shutdown");
            };

            bootstrapper.SystemShutdown += (_, ea) =>
            {
                this.LogEvent("SystemShutdown", ea);
            };

            bootstrapper.DetectCompatiblePackage += (_, ea) =>
            {
                this.LogEvent("DetectCompatiblePackage", ea);
            };

            bootstrapper.DetectForwardCompatibleBundle += (_, ea) =>
            {
                this.LogEvent("DetectForwardCompatibleBundle", ea);
            };

            bootstrapper.DetectMsiFeature += (_, ea) =>
            {
                this.LogEvent("DetectMsiFeature", ea);
            };

            bootstrapper.DetectPackageBegin += (_, ea) =>
            {
                this.LogEvent("DetectPackageBegin", ea);
            };

            bootstrapper.DetectPackageComplete += (_, ea) =>
            {
                this.LogEvent("DetectPackageComplete", ea);
            };

            bootstrapper.DetectPriorBundle += (_, ea) =>
            {
                this.LogEvent("DetectPriorBundle", ea);
            };

            bootstrapper.DetectRelatedMsiPackage += (_, ea) =>
            {
                this.LogEvent("DetectRelatedMsiPackage", ea);
            };

            bootstrapper.DetectTargetMsiPackage += (_, ea) =>
            {
                this.LogEvent("DetectTargetMsiPackage", ea);
            };

            bootstrapper.DetectUpdate += (_, ea) =>
            {
                this.LogEvent("DetectUpdate", ea);
            };

            bootstrapper.DetectUpdateBegin += (_, ea) =>
            {
                this.LogEvent("DetectUpdateBegin", ea);
            };

            bootstrapper.DetectUpdateComplete += (_, ea) =>
            {
                this.LogEvent("DetectUpdateComplete", ea);
            };

            bootstrapper.Elevate += (_, ea) =>
            {
                this.LogEvent("Elevate", ea);
            };

            bootstrapper.Error += (_, ea) =>
            {
                this.LogEvent("Error", ea);
            };

            bootstrapper.ExecuteBegin += (_, ea) =>
            {
                this.LogEvent("ExecuteBegin", ea);
            };

            bootstrapper.ExecuteComplete += (_, ea) =>
            {
                this.LogEvent("ExecuteComplete", ea);
            };

            bootstrapper.ExecuteFilesInUse += (_, ea) =>
            {
                this.LogEvent("ExecuteFilesInUse", ea);
            };

            bootstrapper.ExecuteMsiMessage += (_, ea) =>
            {
                this.LogEvent("ExecuteMsiMessage", ea);
            };

            bootstrapper.ExecutePatchTarget += (_, ea) =>
            {
                this.LogEvent("ExecutePatchTarget", ea);
            };

            // These two begin events are logged by name only, without their arguments.
            bootstrapper.LaunchApprovedExeBegin += (_, ea) =>
            {
                this.LogEvent("LaunchApprovedExeBegin");
            };

            bootstrapper.LaunchApprovedExeComplete += (_, ea) =>
            {
                this.LogEvent("LaunchApprovedExeComplete", ea);
            };

            bootstrapper.PlanBegin += (_, ea) =>
            {
                this.LogEvent("PlanBegin", ea);
            };

            bootstrapper.PlanCompatiblePackage += (_, ea) =>
            {
                this.LogEvent("PlanCompatiblePackage", ea);
            };

            bootstrapper.PlanMsiFeature += (_, ea) =>
            {
                this.LogEvent("PlanMsiFeature", ea);
            };

            bootstrapper.PlanPackageBegin += (_, ea) =>
            {
                this.LogEvent("PlanPackageBegin", ea);
            };

            bootstrapper.PlanPackageComplete += (_, ea) =>
            {
                this.LogEvent("PlanPackageComplete", ea);
            };

            bootstrapper.PlanRelatedBundle += (_, ea) =>
            {
                this.LogEvent("PlanRelatedBundle", ea);
            };

            bootstrapper.PlanTargetMsiPackage += (_, ea) =>
            {
                this.LogEvent("PlanTargetMsiPackage", ea);
            };

            bootstrapper.Progress += (_, ea) =>
            {
                this.LogEvent("Progress", ea);
            };

            bootstrapper.RegisterBegin += (_, ea) =>
            {
                this.LogEvent("RegisterBegin");
            };

            bootstrapper.RegisterComplete += (_, ea) =>
            {
                this.LogEvent("RegisterComplete", ea);
            };

            bootstrapper.ResolveSource += (_, ea) =>
            {
                this.LogEvent("ResolveSource", ea);
            };

            bootstrapper.RestartRequired += (_, ea) =>
            {
                this.LogEvent("RestartRequired", ea);
            };

            bootstrapper.UnregisterBegin += (_, ea) =>
            {
                this.LogEvent("UnregisterBegin", ea);
            };

            bootstrapper.UnregisterComplete += (_, ea) =>
            {
                this.LogEvent("UnregisterComplete", ea);
            };
        }
          /// <summary>
          /// Action commands exposed for binding; their backing fields are assigned in the
          /// constructor.
          /// </summary>
          public ICommand BackCommand { get { return this.BackCommandValue; } }
          public ICommand InstallCommand { get { return this.InstallCommandValue; } }
          public ICommand UpgradeCommand { get { return this.UpgradeCommandValue; } }
          public ICommand UninstallCommand { get { return this.UninstallCommandValue; } }
          public ICommand ModifyCommand { get { return this.ModifyCommandValue; } }
          public ICommand RepairCommand { get { return this.RepairCommandValue; } }
          public ICommand LaunchCommand { get { return this.LaunchCommandValue; } }
          public ICommand ViewLogCommand { get { return this.ViewLogCommandValue; } }
          public ICommand SendLogCommand { get { return this.SendLogCommandValue; } }
          public ICommand CancelCommand { get { return this.CancelCommandValue; } }
          public ICommand ExitCommand { get { return this.ExitCommandValue; } }
          public ICommand CloseInstallerCommand { get { return this.CloseInstallerCommandValue; } }
          /// <summary>
          /// Each Enabled flag goes through SetProperty, which raises PropertyChanged only when the
          /// value actually changes.
          /// </summary>
          public bool BackEnabled
          {
              get { return this.BackEnabledValue; }
              set { base.SetProperty(ref this.BackEnabledValue, value, "BackEnabled"); }
          }
          public bool InstallEnabled
          {
              get { return this.InstallEnabledValue; }
              set { base.SetProperty(ref this.InstallEnabledValue, value, "InstallEnabled"); }
          }
          public bool UpgradeEnabled
          {
              get { return this.UpgradeEnabledValue; }
              set { base.SetProperty(ref this.UpgradeEnabledValue, value, "UpgradeEnabled"); }
          }
          public bool ModifyEnabled
          {
              get { return this.ModifyEnabledValue; }
              set { base.SetProperty(ref this.ModifyEnabledValue, value, "ModifyEnabled"); }
          }
          public bool RepairEnabled
          {
              get { return this.RepairEnabledValue; }
              set { base.SetProperty(ref this.RepairEnabledValue, value, "RepairEnabled"); }
          }
          public bool UninstallEnabled
          {
              get { return this.UninstallEnabledValue; }
              set { base.SetProperty(ref this.UninstallEnabledValue, value, "UninstallEnabled"); }
          }
          public bool LaunchEnabled
          {
              get { return this.LaunchEnabledValue; }
              set { base.SetProperty(ref this.LaunchEnabledValue, value, "LaunchEnabled"); }
          }
          public bool ViewLogEnabled
          {
              get { return this.ViewLogEnabledValue; }
              set { base.SetProperty(ref this.ViewLogEnabledValue, value, "ViewLogEnabled"); }
          }
          public bool SendLogEnabled
          {
              get { return this.SendLogEnabledValue; }
              set { base.SetProperty(ref this.SendLogEnabledValue, value, "SendLogEnabled"); }
          }
          public bool CancelEnabled
          {
              get { return this.CancelEnabledValue; }
              set { base.SetProperty(ref this.CancelEnabledValue, value, "CancelEnabled"); }
          }
          public bool ExitEnabled
          {
              get { return this.ExitEnabledValue; }
              set { base.SetProperty(ref this.ExitEnabledValue, value, "ExitEnabled"); }
          }
          public bool IsInstallingApp
          {
              get { return this.IsInstallingAppValue; }
              set { base.SetProperty(ref this.IsInstallingAppValue, value, "IsInstallingApp"); }
          }
          /// <summary>
          /// Besides notifying, this setter re-queries the ViewLog, SendLog, Exit and
          /// CloseInstaller commands.
          /// </summary>
          public bool HasBeenCancelled
          {
              get { return this.HasBeenCancelledValue; }
              set
              {
                  base.SetProperty(ref this.HasBeenCancelledValue, value, "HasBeenCancelled");
                  this.ViewLogCommandValue.RaiseCanExecuteChanged();
                  this.SendLogCommandValue.RaiseCanExecuteChanged();
                  this.ExitCommandValue.RaiseCanExecuteChanged();
                  this.CloseInstallerCommandValue.RaiseCanExecuteChanged();
              }
          }
          /// <summary>
          /// SendLog's predicate reads IsFailed, so it is re-queried together with the other log
          /// and exit commands.
          /// </summary>
          public bool IsFailed
          {
              get { return this.IsFailedValue; }
              set
              {
                  base.SetProperty(ref this.IsFailedValue, value, "IsFailed");
                  this.ViewLogCommandValue.RaiseCanExecuteChanged();
                  this.SendLogCommandValue.RaiseCanExecuteChanged();
                  this.ExitCommandValue.RaiseCanExecuteChanged();
                  this.CloseInstallerCommandValue.RaiseCanExecuteChanged();
              }
          }
          public bool IsInProgress
          {
              get { return this.IsInProgressValue; }
              set { base.SetProperty(ref this.IsInProgressValue, value, "IsInProgress"); }
          }
          /// <summary>
          /// Re-queries the Install command, whose predicate needs CanProceed.
          /// </summary>
          public bool CanProceed
          {
              get { return this.CanProceedValue; }
              set
              {
                  base.SetProperty(ref this.CanProceedValue, value, "CanProceed");
                  this.InstallCommandValue.RaiseCanExecuteChanged();
              }
          }
          /// <summary>
          /// Re-queries Back, whose predicate needs ShowingLicenses.
          /// </summary>
          public bool ShowingLicenses
          {
              get { return this.ShowingLicensesValue; }
              set
              {
                  base.SetProperty(ref this.ShowingLicensesValue, value, "ShowingLicenses");
                  this.BackCommandValue.RaiseCanExecuteChanged();
              }
          }
          public bool IsInstalled
          {
              get { return this.IsInstalledValue; }
              set { base.SetProperty(ref this.IsInstalledValue, value, "IsInstalled"); }
          }
          /// <summary>
          /// Re-queries ten action commands after the change, since several predicates compare
          /// State.
          /// </summary>
          public InstallationState State
          {
              get { return this.StateValue; }
              set
              {
                  base.SetProperty(ref this.StateValue, value, "State");
                  this.InstallCommandValue.RaiseCanExecuteChanged();
                  this.ModifyCommandValue.RaiseCanExecuteChanged();
                  this.RepairCommandValue.RaiseCanExecuteChanged();
                  this.UninstallCommandValue.RaiseCanExecuteChanged();
                  this.LaunchCommandValue.RaiseCanExecuteChanged();
                  this.CancelCommandValue.RaiseCanExecuteChanged();
                  this.ExitCommandValue.RaiseCanExecuteChanged();
                  this.CloseInstallerCommandValue.RaiseCanExecuteChanged();
                  this.ViewLogCommandValue.RaiseCanExecuteChanged();
                  this.SendLogCommandValue.RaiseCanExecuteChanged();
              }
          }
          public bool Downgrade
          {
              get { return this.DowngradeValue; }
              set { base.SetProperty(ref this.DowngradeValue, value, "Downgrade"); }
          }
          /// <summary>
          /// Re-queries the same ten commands as State, since nearly every predicate tests
          /// Installing.
          /// </summary>
          public bool Installing
          {
              get { return this.InstallingValue; }
              set
              {
                  base.SetProperty(ref this.InstallingValue, value, "Installing");
                  this.InstallCommandValue.RaiseCanExecuteChanged();
                  this.ModifyCommandValue.RaiseCanExecuteChanged();
                  this.RepairCommandValue.RaiseCanExecuteChanged();
                  this.UninstallCommandValue.RaiseCanExecuteChanged();
                  this.LaunchCommandValue.RaiseCanExecuteChanged();
                  this.CancelCommandValue.RaiseCanExecuteChanged();
                  this.ExitCommandValue.RaiseCanExecuteChanged();
                  this.CloseInstallerCommandValue.RaiseCanExecuteChanged();
                  this.ViewLogCommandValue.RaiseCanExecuteChanged();
                  this.SendLogCommandValue.RaiseCanExecuteChanged();
              }
          }
        /// <summary>
        /// Bound button label, starting as "Install".
        /// </summary>
        public string InstallButtonText
        {
            get { return installButtonText; }
            set { this.SetProperty(ref installButtonText, value, "InstallButtonText"); }
        }

        /// <summary>
        /// A negative status means detect failed; nothing is planned then, and with the full UI the
        /// handler still picks a page. For a Layout action the plan is queued in any display mode,
        /// and because Layout matches none of the four checks below, only one Plan call is made. A
        /// quiet uninstall, traced: Display is not Full and Action is Uninstall, so
        /// engine.Plan(Uninstall) runs without a click and PlanComplete then applies.
        /// </summary>
        private void DetectComplete(object sender, DetectCompleteEventArgs e)
          {
              this.LogEvent("DISPLAY: " + this.bootstrapper.Command.Display);
              this.LogEvent("COMMAND: " + this.bootstrapper.Command.Action);
              if (e.Status >= 0)
              {
                  // Any display mode other than Full does not show the main window, so
                  // if we do not automatically queue the plan and Apply, then installation
                  // will not continue and the command prompt will hang and never return because the app domain will still be open.
                  if (this.bootstrapper.Command.Action == LaunchAction.Layout)
                  {
                      this.engine.Plan(LaunchAction.Layout);
                  }

                  if (this.bootstrapper.Command.Display != Display.Full)
                  {
                      this.engine.Log(LogLevel.Verbose, "Invoking automatic plan for non-interactive mode.");
                      if (this.bootstrapper.Command.Action == LaunchAction.Install)
                      {
                          this.engine.Plan(LaunchAction.Install);
                      }
                      if (this.bootstrapper.Command.Action == LaunchAction.Uninstall)
                      {
                          this.engine.Plan(LaunchAction.Uninstall);
                      }
                      if (this.bootstrapper.Command.Action == LaunchAction.Repair)
                      {
                          this.engine.Plan(LaunchAction.Repair);
                      }
                      if (this.bootstrapper.Command.Action == LaunchAction.Modify)
                      {
                          this.engine.Plan(LaunchAction.Modify);
                      }
                  }
              }
          }
          /// <summary>
          /// With arguments, the event args object is serialised to JSON inside parentheses, giving
          /// lines such as "InstallerEVENT: PlanComplete ({...})"; without arguments only the name
          /// follows the prefix.
          /// </summary>
          private void LogEvent(string eventName, EventArgs arguments = null)
          {
              // tag all log messages with an identifiable prefix. Makes 
              // it easier to scan logs
              this.engine.Log(LogLevel.Verbose, arguments == null ? String.Format("InstallerEVENT: {0}", eventName) : String.Format("InstallerEVENT: {0} ({1})", eventName, JsonConvert.SerializeObject(arguments)));
          }

          /// <summary>
          /// Install
          /// </summary>
          public void Install()
          {
              // Plan only starts planning; the PlanComplete handler calls Apply when its status is
              // not negative.
              engine.Plan(LaunchAction.Install);
          }

          public void Upgrade()
          {
              // Uses the UpdateReplace action rather than Install; from planning on, the chain is
              // the same.
              engine.Plan(LaunchAction.UpdateReplace);
          }

          public void Repair()
          {
              // Set before planning, so after the apply the install success page and Launch are
              // offered, and the progress page is built in install mode.
              this.IsInstallingApp = true;
              engine.Plan(LaunchAction.Repair);
          }

          public void Modify()
          {
              // Same effect on pages and Launch as in Repair, for a modify run.
              this.IsInstallingApp = true;
              engine.Plan(LaunchAction.Modify);
          }

          public void Uninstall()
          {
              // Declining does not return to the previous page; it calls CloseInstaller, which
              // exits at once when the progress page is not showing.
              if(MessageBox.Show("Do you want to uninstall SteelGo II?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
              {
                engine.Plan(LaunchAction.Uninstall);
              }
              else
              {
                CloseInstaller();
              }
          }

          public void LaunchApp()
          {
              // The app to start is located under the install path + manufacturer/productname/client
              string appPath = Path.Combine(engine.FormatString("[InstallFolder]"), appPathPrefix, "client", "DaldeliaPlanetarium.Focuser.Windows.Modern.exe");
              try
              {
                  // The installer closes only after Process.Start succeeds. On failure the
                  // exception text is shown and the window stays open.
                  Process.Start(appPath);
                  CloseInstaller();
              }
              catch (Exception ex)
              {
                  MessageBox.Show(ex.ToString());
              }
          }

          public void SendLog()
          {
              // Any failure, such as a missing log that FileMode.Open rejects, skips the mail and
              // shows the exception text instead.
              string content = "";
              try
              {
                  // FileShare.ReadWrite lets the log be read while another handle still has it
                  // open for writing.
                  using (FileStream log = new FileStream(this.logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                  {
                      using (StreamReader reader = new StreamReader(log))
                      {
                          while (reader.Peek() >= 0)
                          {
                              content += (reader.ReadLine() + Environment.NewLine);
                          }
                          // The log is escaped as URI data, line breaks as %0D%0A, so that it
                          // survives whole as the body of a mailto link, "&", "#" and "%" included.
                          content = Uri.EscapeDataString(content);
                      }
                  }
                  string reportMail = "bugreport@support.example";
                  string mailSubject = "[SteelGo II] Installer error";
                  // The subject is escaped separately; the body was already escaped above, and the
                  // default mailto handler receives both as one URI.
                  Process.Start("mailto:" + reportMail + "?subject=" + Uri.EscapeDataString(mailSubject) + "&body=" + content);
              }
              catch (Exception ex)
              {
                  MessageBox.Show(ex.ToString());
              }
          }

          public void ViewLog()
          {
              // The log path is passed to Notepad as its argument string.
              Process.Start("Notepad.exe", this.logPath);
          }

          public void CancelInstaller()
          {
              // Cancelling goes out before the dialog appears. The answer then goes out as
              // Cancelled with true or false and is stored in HasBeenCancelled.
              eventAggregator.Publish(new InstallerEvent(InstallerEventType.Cancelling, true));
              if (MessageBox.Show("Do you want to cancel the installation?", "Installer cancellation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
              {
                  eventAggregator.Publish(new InstallerEvent(InstallerEventType.Cancelled, true));
                  // The aggregator subscription also copies Cancelled into this property, so both
                  // paths store the same value.
                  this.HasBeenCancelled = true;
              }
              else
              {
                  eventAggregator.Publish(new InstallerEvent(InstallerEventType.Cancelled, false));
                  this.HasBeenCancelled = false;
              }

          }

          /// <summary>
          /// While the progress page shows, closing means cancelling: the user is asked, and the
          /// process exits only after a Yes. On No, nothing closes.
          /// </summary>
          public void CloseInstaller()
          {
              if(this.IsInProgress)
                {
                    this.CancelInstaller();
                    //Close process when cancellation was done succesfully.
                    if (this.HasBeenCancelled)
                    {
                        interactionService.CloseUIAndExit();
                    }
                }
                else
                {
                    interactionService.CloseUIAndExit();
                }
            }

            /// <summary>
            /// Runs only for ProductPackage, as chosen by the constructor's handler. For a major
            /// upgrade of an installed product, it reads that product's features and sets
            /// InstallDOCS, InstallSHORTCUTS and InstallASCOM to 1 when the matching feature is
            /// installed locally, and to 0 otherwise. Other operations are only logged.
            /// </summary>
            private void DetectRelatedMsiPackageHandler(object sender, DetectRelatedMsiPackageEventArgs e)
            {
              string productCode = e.ProductCode;
              RelatedOperation operation = e.Operation;
              string packageId = e.PackageId;
              Version ver = e.Version;

              this.LogEvent(string.Format("Detected existing related package {0} (product: {1}) at version {2}, which will be {3}", packageId, productCode, ver, operation));

                if (operation == RelatedOperation.MajorUpgrade)
                {
                    // ProductInstallation looks up the product code already registered with
                    // Windows Installer.
                    Microsoft.Deployment.WindowsInstaller.ProductInstallation productInstallation = new Microsoft.Deployment.WindowsInstaller.ProductInstallation(productCode);
                    // Bundles sometimes try to migrate information from related bundles, even if the related bundle is not even installed, ignore it in that case
                    if (!productInstallation.IsInstalled)
                    {
                        this.LogEvent(string.Format("Migrating Package {0}, which is not installed, so marking it and it's features as Absent", packageId));

                        // Returns before any variable is written, so the three Install* variables
                        // keep their values.
                        return;
                    }

                    this.LogEvent(string.Format("Migrating features for MajorUpgrade of Package {0}", packageId));
                    foreach (var feature in productInstallation.Features)
                    {
                        // Only InstallState.Local counts as present; advertised, source or absent
                        // features are logged as absent.
                        if (feature.State == Microsoft.Deployment.WindowsInstaller.InstallState.Local)
                        {
                            this.LogEvent(string.Format("Migrating feature {1} of Package {0} - marking as Present", packageId, feature.FeatureName));
                        }
                        else
                        {
                            this.LogEvent(string.Format("Migrating feature {1} of Package {0} - marking as Absent", packageId, feature.FeatureName));
                    }

                        // Features outside these three names are logged but leave the engine
                        // variables alone. For example, a locally installed desktop shortcut
                        // feature sets InstallSHORTCUTS to 1.
                        if (feature.FeatureName == "SteelGo_documentation")
                        {
                            if (feature.State == Microsoft.Deployment.WindowsInstaller.InstallState.Local)
                            {
                                this.engine.NumericVariables["InstallDOCS"] = 1;
                            }
                            else
                            {
                                this.engine.NumericVariables["InstallDOCS"] = 0;
                            }
                        }
                        if (feature.FeatureName == "Add_desktop_shortcut")
                        {
                            if (feature.State == Microsoft.Deployment.WindowsInstaller.InstallState.Local)
                            {
                                this.engine.NumericVariables["InstallSHORTCUTS"] = 1;
                            }
                            else
                            {
                                this.engine.NumericVariables["InstallSHORTCUTS"] = 0;
                        }
                        }
                        if (feature.FeatureName == "Ascom_support")
                        {
                            if (feature.State == Microsoft.Deployment.WindowsInstaller.InstallState.Local)
                            {
                                this.engine.NumericVariables["InstallASCOM"] = 1;
                            }
                            else
                            {
                                this.engine.NumericVariables["InstallASCOM"] = 0;
                        }
                        }
                    }
              }
          }
          /// <summary>
          /// Appends the bundle log, then each planned package's log and rollback log, to the
          /// combined log in logVariables order. Each copied file starts with a "File:
          /// &lt;path&gt;" line and an empty line, because the header already ends with a newline
          /// and WriteLine adds another. One more blank line follows the file's content.
          /// </summary>
          public void CopyLogs()
        {
            // FileMode.Append creates the combined log if it is absent and otherwise adds after
            // earlier content; FileShare.Write lets other writers keep the file open meanwhile.
            using (Stream combinedLogStream = File.Open(this.logPath, FileMode.Append, FileAccess.Write, FileShare.Write))
            {
                StreamWriter sw = new StreamWriter(combinedLogStream, Encoding.UTF8);

                foreach (var logVariable in logVariables)
                {
                    // do not fail for the log variables that does not exist. This can happen if we
                    // installed prerequisites and for other packages during the bundle install
                    if (this.engine.StringVariables.Contains(logVariable))
                    {
                        // The variable's value is a path; an empty or stale one fails File.Exists
                        // and is skipped.
                        var fileName = bootstrapper.Engine.StringVariables[logVariable];

                        // If there is a log, then lets see if it exists
                        if (File.Exists(fileName))
                        {
                            // open the file to read
                            using (Stream packageLogStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                // The package log was opened with ReadWrite sharing, so it can be
                                // read even while another handle has it open for writing.
                                StreamReader sr = new StreamReader(packageLogStream, Encoding.UTF8);

                                var s = "File: " + fileName + Environment.NewLine;
                                sw.WriteLine(s);
                                while ((s = sr.ReadLine()) != null)
                                {
                                    sw.WriteLine(s);
                                }
                                sw.WriteLine();
                            }
                        }
                    }
                }
                // The writer is never disposed, so this Flush is what pushes its buffered text
                // into the stream before the using block closes it.
                sw.Flush();
            }
        }


    }
}
