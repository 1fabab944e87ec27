using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI
{
    /// <summary>
    /// Backs the page shown after a failed apply: the engine's last error, when one was reported,
    /// and where the merged log of this run lies.
    /// </summary>
    public class ErrorControlViewModel : BindableBase
    {
        private string errorMessage;
        private int errorCode;
        private string logPath;

        public ErrorControlViewModel(BootstrapperApplication bootstrapper, Engine engine, ErrorEventArgs error, string logName, string logPath)
        {
            // The apply can fail without an Error callback (for example a failed package whose
            // status is only in ApplyComplete); then there is no message to show.
            if (error != null)
            {
                ErrorMessage = error.ErrorMessage;
                ErrorCode = error.ErrorCode;
            }
            else
            {
                ErrorMessage = "The installer did not report an error message. The log tells what went wrong.";
            }
            LogPath = logPath;
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { SetProperty(ref errorMessage, value); }
        }

        public int ErrorCode
        {
            get { return errorCode; }
            set { SetProperty(ref errorCode, value); }
        }

        public string LogPath
        {
            get { return logPath; }
            set { SetProperty(ref logPath, value); }
        }
    }
}
