using System;

namespace InstallerUI
{
    /// <summary>
    /// Service exposing UI functionality to the installer logic
    /// </summary>
    public interface IUIInteractionService
    {
        void ShowMessageBox(string message);

        void CloseUIAndExit();

        /// <summary>
        /// Code on other threads must pass work that touches WPF objects through this method.
        /// </summary>
        void RunOnUIThread(Action body);

        IntPtr GetMainWindowHandle();
    }
}
