/*
 * Builds the text of the screen shown after a cancelled install or uninstall. The constructor
 * picks a sentence by the isInstallingApp flag and appends a common rollback sentence, and
 * BindableBase reports the change to bound views.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Practices.Prism.Mvvm;

namespace InstallerUI
{
    public class CancellationControlViewModel : BindableBase
    {
        #region BindableProperties

        private string CancellationMessageValue = string.Empty;

        public string CancellationMessage
        {
            get { return CancellationMessageValue; }
            set
            {
                OnPropertyChanged("CancellationMessage");
                SetProperty(ref CancellationMessageValue, value);
            }
        }

        #endregion

        #region Constructor

        public CancellationControlViewModel(BootstrapperApplication bootstrapper, Engine engine, bool isInstallingApp)
        {
            if( isInstallingApp)
            {
                CancellationMessage = "The installation has been cancelled.";
            }
            else
            {
                CancellationMessage = "The uninstallation has been cancelled.";
            }
            // Appended after either branch, so installing gives "The installation has been
            // cancelled. The changes made by the installer have been rolled back."
            CancellationMessage += " The changes made by the installer have been rolled back.";
        }

        #endregion
    }
}
