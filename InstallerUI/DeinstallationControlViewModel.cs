/*
 * Backs the uninstall options screen, where the user chooses whether logs and per-user application
 * data are removed and can open either folder. The constructor reads the bundle variables, builds
 * both folder paths and starts each checkbox from the engine's numeric variables. The remove
 * commands copy the checkbox state back into the same engine variables, so the chosen values pass
 * to later engine steps through those variables. The navigate commands open the computed folders
 * in the shell.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using static System.Environment;

using static System.Diagnostics.Process;

namespace InstallerUI
{
    public class DeinstallationControlViewModel : BindableBase
    {
        #region BindableProperties

        /// <summary>
        /// The true defaults are replaced in the constructor by the engine's current RemoveLogs and
        /// RemoveAppData values.
        /// </summary>
        private bool removeLogs = true;
        private bool removeAppData = true;
        private string logsPath = "";
        private string appDataPath = "";
        public bool RemoveLogs { get => removeLogs; set => SetProperty(ref removeLogs, value); }
        public bool RemoveAppData { get => removeAppData; set => SetProperty(ref removeAppData, value); }

        public string LogsPath { get => logsPath; set => SetProperty(ref logsPath, value); }

        public string AppDataPath { get => appDataPath; set => SetProperty(ref appDataPath, value); }

        private DelegateCommand RemoveLogsCommandValue;
        public ICommand RemoveLogsCommand { get { return RemoveLogsCommandValue; } }

        private DelegateCommand NavigateToLogsCommandValue;
        public ICommand NavigateToLogsCommand { get { return NavigateToLogsCommandValue; } }

        private DelegateCommand RemoveAppDataCommandValue;
        public ICommand RemoveAppDataCommand { get { return RemoveAppDataCommandValue; } }

        private DelegateCommand NavigateToAppDataCommandValue;
        public ICommand NavigateToAppDataCommand { get { return NavigateToAppDataCommandValue; } }

        #endregion

        #region Actions

        /// <summary>
        /// Writes the checkbox state into the engine as 1 or 0. It uses the engine stored by the
        /// constructor, so it must run after construction.
        /// </summary>
        public void EngineRemoveLogs()
        {
            if (RemoveLogs)
                engine.NumericVariables["RemoveLogs"] = 1;
            else
                engine.NumericVariables["RemoveLogs"] = 0;
        }

        public void EngineRemoveAppData()
        {
            if (RemoveAppData)
                engine.NumericVariables["RemoveAppData"] = 1;
            else
                engine.NumericVariables["RemoveAppData"] = 0;
        }

        /// <summary>
        /// Opens the folder computed in the constructor, or does nothing when that folder does not
        /// exist.
        /// </summary>
        public void NavigateToLogsFolder()
        {
            NavigateToFolder(LogsPath);
        }

        public void NavigateToAppDataFolder()
        {
            NavigateToFolder(AppDataPath);
        }

        private void NavigateToFolder( string path)
        {
            // With .NET Framework's default shell execute, starting a folder path opens that
            // folder in a file browser window. A folder that was never created is not opened.
            if (Directory.Exists(path))
                Start(path);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Set once in the constructor and used by both remove actions to write engine variables.
        /// </summary>
        private Engine engine;

        public DeinstallationControlViewModel(BootstrapperApplication bootstrapper, Engine engine)
        {
            this.engine = engine;

            var manufacturer = this.engine.StringVariables["BundleManufacturer"];
            var bundleName = this.engine.StringVariables["BundleName"];
            // The relative "manufacturer\bundle name" part shared by both paths, so manufacturer
            // "Vendor" and bundle "App" give "Vendor\App".
            var folder = Path.Combine(manufacturer, bundleName);

            // Per-user roaming data goes under ApplicationData, while logs go under the
            // machine-wide CommonApplicationData folder with the same relative part.
            AppDataPath = Path.Combine(GetFolderPath(SpecialFolder.ApplicationData), folder);
            LogsPath = Path.Combine(GetFolderPath(SpecialFolder.CommonApplicationData), folder);

            // Only exactly 1 counts as checked. 0, 2 or any other value leaves the checkbox
            // cleared.
            RemoveLogs = this.engine.NumericVariables["RemoveLogs"] == 1;
            // CanExecute always returns true, so the command is never disabled. It runs when the
            // view invokes it, usually after the checkbox is toggled.
            RemoveLogsCommandValue = new DelegateCommand(() => { EngineRemoveLogs(); }, () => { return true; });
            NavigateToLogsCommandValue = new DelegateCommand(() => { NavigateToLogsFolder(); }, () => { return true; });

            RemoveAppData = this.engine.NumericVariables["RemoveAppData"] == 1;
            RemoveAppDataCommandValue = new DelegateCommand(() => { EngineRemoveAppData(); }, () => { return true; });
            NavigateToAppDataCommandValue = new DelegateCommand(() => { NavigateToAppDataFolder(); }, () => { return true; });
        }

        #endregion

    }

}
