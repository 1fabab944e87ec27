/*
 * Builds the message for the page shown after an uninstall and exposes it as a property that
 * raises change notifications through SetProperty.
 */
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI
{
    /// <summary>
    /// Backs the page shown after a successful uninstall.
    /// </summary>
    public class DeinstallationSuccessControlViewModel : BindableBase
    {
        private string deinstallationMessage;

        public DeinstallationSuccessControlViewModel(BootstrapperApplication bootstrapper, Engine engine)
        {
            // The text is set once, from the engine's BundleName variable; a bundle named Foo
            // gives "Foo has been removed from this computer."
            DeinstallationMessage = string.Format("{0} has been removed from this computer.", engine.StringVariables["BundleName"]);
        }

        public string DeinstallationMessage
        {
            get { return deinstallationMessage; }
            set { SetProperty(ref deinstallationMessage, value); }
        }
    }
}
