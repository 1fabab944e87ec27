/*
 * View model for the license screen. MEF exports it as a non-shared part, so each import gets a
 * new instance. It only keeps the engine passed to its constructor.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI
{
    [Export, PartCreationPolicy( CreationPolicy.NonShared)]
    public class EulaControlViewModel : BindableBase
    {
        #region Constructor

        private Engine engine;
        public EulaControlViewModel( BootstrapperApplication bootstrapper, BootstrapperApplicationData data, Engine engine)
        {
            this.engine = engine;
        }

        #endregion
    }
}
