/*
 * Enums for the installer's screens and for the stages an installation moves through, from
 * detection to completion.
 */
namespace InstallerUI
{
    public enum UIState
    {
        EULA,
        Progress,
        Uninstall,
        Success
    }

    public enum InstallationState
    {
        Initializing,
        DetectedAbsent,
        DetectedPresent,
        DetectedNewer,
        Applying,
        Applied,
        Failed,
        Completed
    }
}
