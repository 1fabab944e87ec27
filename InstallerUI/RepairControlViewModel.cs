/*
 * Holds the same ASCOM, documentation, shortcut and install-folder state as
 * ModifyControlViewModel, in a class of its own. On construction it probes the registry for the
 * ASCOM Platform 6.2 uninstall entry. It then loads its flags from the engine's numeric variables
 * and the path from the expanded InstallFolder. Each Engine method pushes one property back to the
 * engine and runs only when its command executes, so bound values and engine variables can differ
 * until then.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using Dordetec.Abot.EventAggregator;

namespace InstallerUI
{
    /// <summary>
    /// Each MEF import receives a fresh instance because of NonShared, so the constructor's
    /// registry and engine reads happen once per instance.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RepairControlViewModel : BindableBase
    {
        public RepairControlViewModel(BootstrapperApplication bootstrapper, BootstrapperApplicationData data, Engine engine)
        {
            _engine = engine;
            DetectAscomVersion();

            // Compares with 1: a stored 1 selects the option, and 0 or any other number, such as
            // 2, clears it.
            InstallAscom = _engine.NumericVariables["InstallASCOM"] == 1;
            InstallDocs = _engine.NumericVariables["InstallDOCS"] == 1;
            InstallShortcuts = _engine.NumericVariables["InstallSHORTCUTS"] == 1;
            // InstallPath receives the expanded folder text with nothing appended.
            InstallPath = _engine.FormatString("[InstallFolder]");

            // Each command's can-execute delegate returns true, so the command is always
            // available.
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
        /// Maps true to 1L and false to 0L, the same encoding the constructor reads back with its
        /// == 1 test.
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
        /// Copies InstallPath into the InstallFolder string variable only while InstallShortcuts is
        /// true; when it is false, the call does nothing.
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
            // SetProperty skips the assignment and the notification when the new value equals the
            // stored one.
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
            // Following SetProperty with OnPropertyChanged means PropertyChanged fires at least
            // once per assignment, and twice when the value actually changed.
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
        /// Decides installation solely from whether the ASCOM Platform 6.2 uninstall key exists
        /// under HKLM, as seen in the process's default registry view. Both branches set the flags
        /// as a complementary pair.
        /// </summary>
        private void DetectAscomVersion()
        {

            const string AscomUninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ASCOM Platform 6.2";
            // A missing key yields null, and a using block over null does nothing at disposal.
            using (RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(AscomUninstallKey))
            {
                if (localMachineKey != null)
                {
                    // Without a DisplayVersion value the cast gives null, not an empty string; a
                    // value of another registry type would throw InvalidCastException.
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
