/*
 * One bindable row of the third-party list, holding a component's name, author, version and
 * license file name. Its command opens that license file, found beside the running assembly, with
 * the program the shell associates with the file.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using static System.Diagnostics.Process;

namespace InstallerUI
{
    public class ThirdParty : BindableBase
    {
        #region  LicenseFile

        private DelegateCommand NavigateToLicenseCommandValue;
        public ICommand NavigateToLicenseCommand { get { return NavigateToLicenseCommandValue; } }

        public void NavigateToLicense()
        {
            // The directory of the running assembly, so license files must be shipped next to it.
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Joined by plain concatenation, so "C:\App" and "Ascom.txt" give "C:\App\Ascom.txt".
            // A rooted LicenseFile would still be appended to this directory.
            Start(path + "\\" + LicenseFile);
        }

        #endregion

        #region BindableProperties

        private string name;
        private string author;
        private string version;
        private string licenseFile;
        
        public string Name { get => name; set => SetProperty(ref name, value); }
        public string Author { get => author; set => SetProperty(ref author, value); }
        public string Version { get => version; set => SetProperty(ref version, value); }
        /// <summary>
        /// Contains Path where the License file is shipped with the installer.
        /// </summary>
        public string LicenseFile { get => licenseFile; set => SetProperty(ref licenseFile, value); }

        #endregion

        #region Constructor

        public ThirdParty( string name, string author, string version, string licenseFile)
        {
            Name = name;
            Author = author;
            Version = version;
            LicenseFile = licenseFile;
            // Created after the properties are set. CanExecute is always true, so the license link
            // is never disabled.
            NavigateToLicenseCommandValue = new DelegateCommand(() => { NavigateToLicense(); }, () => { return true; });
        }

        #endregion
    }
}
