/*
 * View model for the success screen. It builds the product's install folder from engine variables
 * and derives the German and English manual paths from it. It exposes these as bindable
 * properties, along with a command that opens the install folder. All paths are computed once, in
 * the constructor. Nothing here recomputes them if the engine's InstallFolder variable changes
 * later.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;

namespace InstallerUI
{
    public class InstallationSuccessControlViewModel : BindableBase
    {
        private DelegateCommand NavigateToAppDataCommandValue;
        private string installedPathValue;
        private string docsDEPathValue;
        private string docsENPathValue;
        private bool planInstallation;
        private bool planDeinstallation;

        public string docsEN = "EN_SteelGo-II_Software_A5.pdf";

        public string docsDE = "DE_SteelGo-II_Software_A5.pdf";

        public InstallationSuccessControlViewModel(BootstrapperApplication bootstrapper, Engine engine)
        {
            var manufacturer = engine.StringVariables["BundleManufacturer"];
            var productName = engine.StringVariables["BundleName"];
            var productSubPath = Path.Combine(manufacturer, productName);
            var installPath = Path.Combine(engine.FormatString("[InstallFolder]"), productSubPath);

            DocsDEPath = Path.Combine(installPath, "docs", docsDE);
            DocsENPath = Path.Combine(installPath, "docs", docsEN);
            InstalledPath = installPath;

            // The can-execute delegate always returns true, so the bound control is never
            // disabled.
            NavigateToAppDataCommandValue = new DelegateCommand(
                () => { NavigateToAppDataFolder(); },
                () => true);
        }

        public ICommand NavigateToAppDataCommand
        {
            get { return this.NavigateToAppDataCommandValue; }
        }

        public string InstalledPath
        {
            get { return this.installedPathValue; }
            set { SetProperty(ref this.installedPathValue, value); }
        }

        public string DocsDEPath
        {
            get { return this.docsDEPathValue; }
            set { SetProperty(ref this.docsDEPathValue, value); }
        }

        public string DocsENPath
        {
            get { return this.docsENPathValue; }
            set { SetProperty(ref this.docsENPathValue, value); }
        }

        public bool PlanInstallation
        {
            get { return this.planInstallation; }
            set { SetProperty(ref this.planInstallation, value); OnPropertyChanged("PlanInstallation"); }
        }

        public bool PlanDeinstallation
        {
            get { return this.planDeinstallation; }
            set { SetProperty(ref this.planDeinstallation, value); OnPropertyChanged("PlanDeinstallation"); }
        }

        /// <summary>
        /// Passes the install folder to Process.Start, which hands the path to the shell to open. A
        /// folder that does not exist makes Process.Start throw, and nothing here catches it.
        /// </summary>
        public void NavigateToAppDataFolder()
        {
            NavigateToFolder(InstalledPath);
        }

        private void NavigateToFolder(string path)
        {
            Process.Start(path);
        }
    }
}
