using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace InstallerUI
{
    /// <summary>
    /// The UI side the view models reach through IUIInteractionService: the dispatcher of the
    /// bootstrapper's UI thread and, for a full display, the main window.
    /// </summary>
    public class UIInteractionService : IUIInteractionService
    {
        private readonly Dispatcher dispatcher;
        private bool exiting;

        public UIInteractionService(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Null when the display is not Full: then no window is shown.
        /// </summary>
        public Window MainWindow { get; set; }

        /// <summary>
        /// True once CloseUIAndExit has run, so the window may close without asking.
        /// </summary>
        public bool Exiting { get { return this.exiting; } }

        public void ShowMessageBox(string message)
        {
            this.RunOnUIThread(() => MessageBox.Show(message));
        }

        /// <summary>
        /// Queued behind the work already passed to RunOnUIThread, then closes the window and
        /// ends the dispatcher loop, so the bootstrapper's Run goes on to quit the engine.
        /// </summary>
        public void CloseUIAndExit()
        {
            this.dispatcher.BeginInvoke((Action)(() =>
            {
                this.exiting = true;
                this.MainWindow?.Close();
                this.dispatcher.InvokeShutdown();
            }));
        }

        /// <summary>
        /// Queues the work on the UI thread and returns at once.
        /// </summary>
        public void RunOnUIThread(Action body)
        {
            this.dispatcher.BeginInvoke(body);
        }

        /// <summary>
        /// The window handle that parents the engine's prompts (elevation); zero without a window.
        /// Called from the engine's thread, so the handle is read on the UI thread.
        /// </summary>
        public IntPtr GetMainWindowHandle()
        {
            return this.dispatcher.Invoke((Func<IntPtr>)(() =>
                this.MainWindow == null ? IntPtr.Zero : new WindowInteropHelper(this.MainWindow).Handle));
        }
    }
}
