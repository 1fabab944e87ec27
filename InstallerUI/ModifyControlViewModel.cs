/*
 * Mirrors the bundle engine's ASCOM, documentation and shortcut choices and its install folder
 * into bindable properties, and writes them back through commands. The constructor first checks
 * the registry for an ASCOM Platform 6.2 uninstall entry. It then reads InstallASCOM, InstallDOCS,
 * InstallSHORTCUTS and the expanded InstallFolder. Changing a property only updates the view
 * model. The engine variable changes only when the matching command runs and copies the current
 * value across.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;

namespace InstallerUI
{
    /// <summary>
    /// NonShared creation gives each MEF import its own instance, so the registry detection and
    /// engine reads repeat for every instance created.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ModifyControlViewModel : BindableBase
    {
        public ModifyControlViewModel(BootstrapperApplication bootstrapper, BootstrapperApplicationData data, Engine engine)
        {
            _engine = engine;
            DetectAscomVersion();

            // Only an exact 1 counts as selected; 0, 2 or any other value reads as false.
            InstallAscom = _engine.NumericVariables["InstallASCOM"] == 1;
            InstallDocs = _engine.NumericVariables["InstallDOCS"] == 1;
            InstallShortcuts = _engine.NumericVariables["InstallSHORTCUTS"] == 1;
            // FormatString expands the bracketed variable reference to InstallFolder's current
            // text, so InstallPath starts as the resolved folder.
            InstallPath = _engine.FormatString("[InstallFolder]");

            // The can-execute delegate always returns true, so none of these commands is ever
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

            InstallPathCommandValue = new DelegateCommand(EngineInstallPath, () => true);
        }

        private readonly Engine _engine;
        private DelegateCommand InstallAscomCommandValue;
        private DelegateCommand InstallDocsCommandValue;
        private DelegateCommand InstallShortcutsCommandValue;
        private DelegateCommand InstallPathCommandValue;
        private bool installAscom;
        private bool installDocs;
        private bool installShortcuts;
        private string installPath = string.Empty;
        private bool ascomInstalled;
        private bool ascomNotInstalled;
        private string ascomVersion = string.Empty;

        public ICommand InstallAscomCommand
        {
            get { return InstallAscomCommandValue; }
        }

        /// <summary>
        /// Writes 1 when InstallAscom is true and 0 otherwise, so the engine receives whatever the
        /// property holds at the moment the command runs.
        /// </summary>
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

        public ICommand InstallPathCommand
        {
            get { return InstallPathCommandValue; }
        }

        /// <summary>
        /// The write depends on InstallShortcuts, not on the path itself: while InstallShortcuts is
        /// false, this call leaves InstallFolder untouched.
        /// </summary>
        public void EngineInstallPath()
        {
            if (InstallShortcuts)
            {
                _engine.StringVariables["InstallFolder"] = InstallPath;
            }
        }

        public bool InstallAscom
        {
            get { return installAscom; }
            // SetProperty stores the value and raises PropertyChanged only when it differs from
            // the current one.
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

        public string AscomVersion
        {
            get { return ascomVersion; }
            // The extra OnPropertyChanged raises the notification even when SetProperty found no
            // change, so bindings refresh on every assignment.
            set { SetProperty(ref ascomVersion, value); OnPropertyChanged("AscomVersion"); }
        }

        public bool AscomInstalled
        {
            get { return ascomInstalled; }
            set { SetProperty(ref ascomInstalled, value); OnPropertyChanged("AscomInstalled"); }
        }

        public bool AscomNotInstalled
        {
            get { return ascomNotInstalled; }
            set { SetProperty(ref ascomNotInstalled, value); OnPropertyChanged("AscomNotInstalled"); }
        }

        /// <summary>
        /// Looks up the ASCOM Platform 6.2 uninstall entry under HKLM in the process's default
        /// registry view. It sets the two installed flags as opposites, so exactly one of them is
        /// true afterwards.
        /// </summary>
        private void DetectAscomVersion()
        {

            const string AscomUninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ASCOM Platform 6.2";
            // OpenSubKey returns null for a missing key; a using block accepts null and simply
            // skips disposal.
            using (RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(AscomUninstallKey))
            {
                if (localMachineKey != null)
                {
                    // A missing DisplayVersion value makes GetValue return null, so AscomVersion
                    // becomes null rather than empty; a non-string value would make the cast
                    // throw.
                    AscomVersion = (string)localMachineKey.GetValue("DisplayVersion");
                    AscomInstalled = true;
                    AscomNotInstalled = false;
                }
                else
                {
                    AscomVersion = "";
                    AscomInstalled = false;
                    AscomNotInstalled = true;
                }
            }
        }
    }
}
