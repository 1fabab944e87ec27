/*
 * Kinds of InstallerEvent messages: pausing, cancelling, proceeding, or showing the EULA or
 * third-party text.
 */
using Microsoft.Practices.Prism.Mvvm;

namespace InstallerUI
{
    public enum InstallerEventType
    {
        Pausing = 0,
        Paused,
        Cancelling,
        Cancelled,
        CanProceed,
        ShowEULA,
        ShowThirdParty
    }
}
