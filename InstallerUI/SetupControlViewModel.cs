/*
 * Drives the setup view. It reads the bundle's manufacturer, name and platform from the engine and
 * builds a Manufacturer\Name prefix. The prefix is used to find an existing installation in the
 * registry and to build the displayed install path. ASCOM detection combines the platform registry
 * key, the uninstall entries and the Program Files folders into installed, upgrade or
 * not-installed states. The engine's InstallFolder holds the parent folder, while InstallPath
 * shows that folder plus the prefix. Commands copy bound choices into engine variables, and
 * license agreement and document navigation are published as events through the event aggregator.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using Dordetec.Abot.EventAggregator;

using WinForms = System.Windows.Forms;

namespace InstallerUI
{
    /// <summary>
    /// NonShared makes MEF build a separate instance per import, and each instance repeats the
    /// detection below.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SetupControlViewModel : BindableBase
    {
        /// <summary>
        /// Order matters here. _eventAggregator must be set before AgreeToLicense is assigned,
        /// because its setter publishes an event. The three bundle variables must be read before
        /// DetectSteelGoVersion uses _prefix and _bundlePlatform.
        /// </summary>
        public SetupControlViewModel(BootstrapperApplication bootstrapper, BootstrapperApplicationData data, Engine engine, EventAggregator eventAggregator)
        {
            _engine = engine;
            _eventAggregator = eventAggregator;
            _bundleManufacturer = _engine.StringVariables["BundleManufacturer"];
            _bundleName = _engine.StringVariables["BundleName"];
            _bundlePlatform = _engine.StringVariables["BundlePlatform"];
            // For manufacturer Maker and bundle name App the prefix is Maker\App, which serves
            // both as a registry subkey and as a path suffix.
            _prefix = $@"{_bundleManufacturer}\{_bundleName}";
            DetectAscomVersion();
            DetectSteelGoVersion();

            // Only a stored value of exactly 1 selects an option; any other number leaves it
            // cleared.
            InstallAscom = _engine.NumericVariables["InstallASCOM"] == 1;
            InstallDocs = _engine.NumericVariables["InstallDOCS"] == 1;
            InstallShortcuts = _engine.NumericVariables["InstallSHORTCUTS"] == 1;
            // Assigning AgreeToLicense here already publishes a CanProceed event carrying the
            // engine's stored agreement.
            AgreeToLicense = _engine.NumericVariables["AgreeToLicense"] == 1;
            // When InstallFolder expands to C:\Program Files, InstallPath becomes C:\Program
            // Files\Maker\App, while the engine variable keeps the folder without the prefix.
            InstallPath = Path.Combine(_engine.FormatString("[InstallFolder]"), this._prefix);

            // If already installed, use the existing installation path
            if (SteelGoInstalled && SteelGoPath != null)
            {
                // InstallDir from the registry replaces the default folder; if that value is
                // missing, the default folder stays.
                InstallPath = Path.Combine(SteelGoPath, this._prefix);
                // The engine gets the registry folder without the prefix, so InstallPath still
                // equals InstallFolder plus the prefix.
                _engine.StringVariables["InstallFolder"] = SteelGoPath;
            }

            // Every command here has a can-execute delegate that returns true, so none is ever
            // disabled.
            InstallAscomCommandValue = new DelegateCommand(() =>
            {
                EngineInstallAscom();
            }, () =>
            {
                return true;
            });

            InstallDocsCommandValue = new DelegateCommand(() =>
            {
                EngineInstallDocs();
            }, () =>
            {
                return true;
            });

            InstallShortcutsCommandValue = new DelegateCommand(() =>
            {
                EngineInstallShortcuts();
            }, () =>
            {
                return true;
            });

            AgreeToLicenseCommandValue = new DelegateCommand(() =>
            {
                EngineAgreeToLicense();
            }, () =>
            {
                return true;
            });

            ChangeInstallationPathCommandValue = new DelegateCommand(() =>
            {
                EngineChangeInstallationPath();
            }, () =>
            {
                return true;
            });

            InstallPathCommandValue = new DelegateCommand(EngineInstallPath, () => true);

            NavigateToEulaCommandValue = new DelegateCommand(() =>
            {
                NavigateToEula();
            }, () =>
            {
                return true;
            });

            NavigateToThirdPartyCommandValue = new DelegateCommand(() =>
            {
                NavigateToThirdParty();
            }, () =>
            {
                return true;
            });
        }

        private readonly Engine _engine;
        private readonly EventAggregator _eventAggregator;
        private DelegateCommand InstallAscomCommandValue;
        private DelegateCommand InstallDocsCommandValue;
        private DelegateCommand InstallShortcutsCommandValue;
        private DelegateCommand AgreeToLicenseCommandValue;
        private DelegateCommand ChangeInstallationPathCommandValue;
        private DelegateCommand InstallPathCommandValue;
        private DelegateCommand NavigateToEulaCommandValue;
        private DelegateCommand NavigateToThirdPartyCommandValue;
        private bool installAscom;
        private bool installDocs;
        private bool installShortcuts;
        private string installPath = string.Empty;
        private bool agreeToLicense;
        private string steelGoVersion = string.Empty;
        private bool steelGoInstalled;
        private string steelGoPath = string.Empty;
        private bool ascomInstalled;
        /// <summary>
        /// Starts true, so the view reports no existing installation until DetectSteelGoVersion has
        /// run.
        /// </summary>
        private bool steelGoNotInstalled = true;
        private bool ascomNotInstalled;
        private string ascomVersion = string.Empty;
        private bool ascomUpgrade;
        private string ascomVersionUpgrade = string.Empty;
        private string _prefix;
        private string _bundleManufacturer;
        private string _bundleName;
        private string _bundlePlatform;

        public ICommand InstallAscomCommand
        {
            get { return InstallAscomCommandValue; }
        }

        public void EngineInstallAscom()
        {
            if (InstallAscom)
            {
                _engine.NumericVariables["InstallASCOM"] = 1L;
            }
            else
            {
                _engine.NumericVariables["InstallASCOM"] = 0L;
            }
        }

        public ICommand InstallDocsCommand
        {
            get { return InstallDocsCommandValue; }
        }

        public void EngineInstallDocs()
        {
            if (InstallDocs)
            {
                _engine.NumericVariables["InstallDOCS"] = 1L;
            }
            else
            {
                _engine.NumericVariables["InstallDOCS"] = 0L;
            }
        }

        public ICommand InstallShortcutsCommand
        {
            get { return InstallShortcutsCommandValue; }
        }

        public void EngineInstallShortcuts()
        {
            if (InstallShortcuts)
            {
                _engine.NumericVariables["InstallSHORTCUTS"] = 1L;
            }
            else
            {
                _engine.NumericVariables["InstallSHORTCUTS"] = 0L;
            }
        }

        public ICommand AgreeToLicenseCommand
        {
            get { return AgreeToLicenseCommandValue; }
        }

        /// <summary>
        /// Writes 1L or 0L from the current AgreeToLicense value; the CanProceed event comes from
        /// the property setter, not from here.
        /// </summary>
        public void EngineAgreeToLicense()
        {
            if (AgreeToLicense)
            {
                _engine.NumericVariables["AgreeToLicense"] = 1L;
            }
            else
            {
                _engine.NumericVariables["AgreeToLicense"] = 0L;
            }
        }

        public ICommand ChangeInstallationPath
        {
            get { return ChangeInstallationPathCommandValue; }
        }

        /// <summary>
        /// Remembers InstallFolder and shows a folder picker. On a non-empty selection it stores
        /// the chosen folder in the engine and the folder plus prefix in InstallPath; picking
        /// D:\Apps gives InstallFolder D:\Apps and InstallPath D:\Apps\Maker\App. The dialog result
        /// itself is not checked: a cancelled fresh dialog leaves SelectedPath empty, which takes
        /// the else branch.
        /// </summary>
        public void EngineChangeInstallationPath()
        {
            string prevInstallFolder = _engine.StringVariables["InstallFolder"];
            using WinForms.FolderBrowserDialog folderBrowserDialog = new WinForms.FolderBrowserDialog();
            folderBrowserDialog.ShowDialog();
            if (!string.IsNullOrEmpty(folderBrowserDialog.SelectedPath))
            {
                InstallPath = Path.Combine(folderBrowserDialog.SelectedPath, _prefix);
                _engine.StringVariables["InstallFolder"] = folderBrowserDialog.SelectedPath;
            }
            else
            {
                // Writes back the value read at the start, so InstallFolder and InstallPath stay
                // as they were.
                _engine.StringVariables["InstallFolder"] = prevInstallFolder;
            }
        }

        public ICommand InstallPathCommand
        {
            get { return InstallPathCommandValue; }
        }

        /// <summary>
        /// Runs only while InstallShortcuts is true. It copies InstallPath as it stands, which the
        /// constructor and the folder picker build with the prefix appended.
        /// </summary>
        public void EngineInstallPath()
        {
            if (InstallShortcuts)
            {
                _engine.StringVariables["InstallFolder"] = InstallPath;
            }
        }

        public ICommand NavigateToEulaCommand
        {
            get { return NavigateToEulaCommandValue; }
        }

        public ICommand NavigateToThirdPartyCommand
        {
            get { return NavigateToThirdPartyCommandValue; }
        }

        public bool InstallAscom
        {
            get { return installAscom; }
            set { SetProperty(ref installAscom, value); }
        }

        public bool InstallDocs
        {
            get { return installDocs; }
            set { SetProperty(ref installDocs, value); }
        }

        public bool InstallShortcuts
        {
            get { return installShortcuts; }
            set { SetProperty(ref installShortcuts, value); }
        }

        public string InstallPath
        {
            get { return installPath; }
            set { SetProperty(ref installPath, value); }
        }

        /// <summary>
        /// Raises PropertyChanged before the value is stored, and SetProperty raises it again only
        /// on a change. CanProceed is then published with the new value on every assignment,
        /// changed or not, so subscribers receive the agreement state each time it is set.
        /// </summary>
        public bool AgreeToLicense
        {
            set
            {
                OnPropertyChanged("AgreeToLicense");
                SetProperty(ref agreeToLicense, value);
                _eventAggregator.Publish(new InstallerEvent(InstallerEventType.CanProceed, value));
            }
            get { return agreeToLicense; }
        }

        public string SteelGoVersion
        {
            get { return steelGoVersion; }
            // SetProperty notifies on a change and OnPropertyChanged notifies again
            // unconditionally, so bindings see every assignment.
            set { SetProperty(ref steelGoVersion, value); OnPropertyChanged("SteelGoVersion"); }
        }

        public string SteelGoPath
        {
            get { return steelGoPath; }
            set { SetProperty(ref steelGoPath, value); OnPropertyChanged("SteelGoPath"); }
        }

        public string AscomVersion
        {
            get { return ascomVersion; }
            set { SetProperty(ref ascomVersion, value); OnPropertyChanged("AscomVersion"); }
        }

        public string AscomVersionUpgrade
        {
            get { return ascomVersionUpgrade; }
            set { SetProperty(ref ascomVersionUpgrade, value); OnPropertyChanged("AscomVersionUpgrade"); }
        }

        public bool SteelGoInstalled
        {
            get { return steelGoInstalled; }
            set { SetProperty(ref steelGoInstalled, value); OnPropertyChanged("SteelGoInstalled"); }
        }

        public bool AscomInstalled
        {
            get { return ascomInstalled; }
            set { SetProperty(ref ascomInstalled, value); OnPropertyChanged("AscomInstalled"); }
        }

        public bool SteelGoNotInstalled
        {
            get { return steelGoNotInstalled; }
            set { SetProperty(ref steelGoNotInstalled, value); OnPropertyChanged("SteelGoNotInstalled"); }
        }

        public bool AscomNotInstalled
        {
            get { return ascomNotInstalled; }
            set { SetProperty(ref ascomNotInstalled, value); OnPropertyChanged("AscomNotInstalled"); }
        }

        public bool AscomUpgrade
        {
            get { return ascomUpgrade; }
            set { SetProperty(ref ascomUpgrade, value); OnPropertyChanged("AscomUpgrade"); }
        }

        /// <summary>
        /// Publishes ShowEULA with a true payload; this view model does nothing else to display the
        /// document.
        /// </summary>
        public void NavigateToEula()
        {
            _eventAggregator.Publish(new InstallerEvent(InstallerEventType.ShowEULA, true));
        }

        public void NavigateToThirdParty()
        {
            _eventAggregator.Publish(new InstallerEvent(InstallerEventType.ShowThirdParty, true));
        }

        /// <summary>
        /// Resets the flags, picks the registry view from BundlePlatform, then opens HKLM\SOFTWARE\
        /// plus the prefix. The key's presence alone marks an installation, and Version and
        /// InstallDir are read from it.
        /// </summary>
        private void DetectSteelGoVersion()
        {
            SteelGoInstalled = false;
            // Writes the field directly, so no PropertyChanged is raised for this reset.
            steelGoNotInstalled = true;

            RegistryView view = RegistryView.Default;
            // Only the exact string x64 selects the 64-bit view; x86, an empty string or any other
            // value reads the 32-bit view, so the initial Default is always replaced.
            if (_bundlePlatform == "x64")
            {
                view = RegistryView.Registry64;
            }
            else
            {
                view = RegistryView.Registry32;
            }

            // The using block disposes the subkey and accepts null when the key does not exist.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view).OpenSubKey(@"SOFTWARE\" + _prefix))
            {
                if (key != null)
                {
                    // A missing Version value leaves SteelGoVersion null.
                    SteelGoVersion = (string)key.GetValue("Version");
                    SteelGoInstalled = true;
                    SteelGoNotInstalled = false;
                    // InstallDir may be absent, leaving SteelGoPath null even though
                    // SteelGoInstalled is true; the constructor then keeps the default folder.
                    SteelGoPath = (string)key.GetValue("InstallDir");
                }
                else
                {
                    SteelGoVersion = string.Empty;
                    SteelGoInstalled = false;
                    SteelGoNotInstalled = true;
                }
            }
        }

        /// <summary>
        /// Works in three stages that can override each other. The SOFTWARE\ASCOM\Platform key
        /// marks an installed platform; failing that, any uninstall entry whose name contains ascom
        /// marks an upgrade. Finally, if there is no ASCOM folder under either Program Files
        /// location, every flag is cleared. In the upgrade state, AscomInstalled and
        /// AscomNotInstalled are both false.
        /// </summary>
        private void DetectAscomVersion()
        {
            AscomVersion = string.Empty;
            AscomInstalled = false;
            AscomNotInstalled = true;
            AscomUpgrade = false;

            // Read through Registry.LocalMachine, the process's default view, unlike
            // DetectSteelGoVersion, which chooses the view from BundlePlatform.
            using (RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ASCOM\Platform"))
            {
                if (localMachineKey != null)
                {
                    // The version comes from the Platform Version value; if that value is absent,
                    // AscomVersion is null.
                    AscomVersion = (string)localMachineKey.GetValue("Platform Version");
                    AscomInstalled = true;
                    AscomNotInstalled = false;
                }
                else
                {
                    AscomVersion = string.Empty;
                    AscomInstalled = false;
                    AscomNotInstalled = true;
                }
            }

            // Look for an older ASCOM installation among the uninstall entries
            if (AscomNotInstalled == true)
            {
                using RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
                string[] uninstKeys = localMachineKey.GetSubKeyNames();
                foreach (string key in uninstKeys)
                {
                    // Case-insensitive substring match, so a subkey named ASCOM Platform 6.2 and
                    // one containing lower-case ascom both qualify.
                    if (key.IndexOf("ascom", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        using RegistryKey ascom = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + key);
                        // Each matching subkey overwrites AscomVersionUpgrade, so with several
                        // matches the last one in GetSubKeyNames order wins; a matching key
                        // without DisplayVersion sets it to null.
                        AscomVersionUpgrade = (string)ascom.GetValue("DisplayVersion");
                        AscomUpgrade = true;
                        AscomNotInstalled = false;
                    }
                }
            }

            // Determine if Ascom registry keys are valid, i.e. Ascom files exist
            var programFiles = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            // Both standard Program Files locations are checked, so an ASCOM folder under either
            // one keeps the registry findings.
            var programFilesX86 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
            var programFilesAscom = System.IO.Path.Combine(programFiles, "ASCOM");
            var programFilesX86Ascom = System.IO.Path.Combine(programFilesX86, "ASCOM");
            // If neither Program Files\ASCOM folder exists, all findings above are discarded and
            // the platform counts as not installed, including the upgrade case.
            if (!Directory.Exists(programFilesAscom) && (!Directory.Exists(programFilesX86Ascom)))
            {
                // AscomVersionUpgrade is not cleared here, so it can still hold a version while
                // AscomUpgrade is false.
                AscomVersion = string.Empty;
                AscomInstalled = false;
                AscomNotInstalled = true;
                AscomUpgrade = false;
            }
        }
    }
}
