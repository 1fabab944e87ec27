/*
 * Runs a supplied task repeatedly in the background, waiting one period before each run. The loop
 * starts in the constructor and stops only when the cancellation source is cancelled during
 * disposal. A failing run is logged and passed to the error handler, and the loop then continues.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Dordetec.Logging.Interfaces;


namespace Dordetec.Dranetra.Devices.RalreRix
{

    /// <summary>
    ///   Updating is the process of querying the Steel-drive controller to get his latest state,
    ///   so that the application keeps track of the Focuser's status.
    /// </summary>
    /// <remarks>Designed as a disposable service.</remarks>
    public class Updater : IDisposable
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        ///   The task to perform after each period.
        /// </summary>
        private readonly Func<CancellationToken, Task> taskProvider;
        private readonly TimeSpan period;
        private readonly Action<Exception> errorHandler;
        private readonly ILogger logger;
        private readonly Task loopTask;

        private bool disposed;


        public Updater(Func<CancellationToken, Task> taskProvider, TimeSpan period,
            Action<Exception> errorHandler, ILogger logger)
        {
            this.taskProvider = taskProvider;
            this.period = period;
            this.errorHandler = errorHandler;
            this.logger = logger;
            // Starts the loop immediately, so the first run comes one period after construction.
            loopTask = LoopAsync();
        }


        private async Task LoopAsync()
        {
            while (true)
            {
                try
                {
                    // The delay begins after the previous task completes, so runs are spaced by
                    // the period plus each task's duration.
                    await Task.Delay(period, cts.Token).ConfigureAwait(false);
                    await taskProvider(cts.Token).ConfigureAwait(false);
                }
                catch when (cts.IsCancellationRequested)
                {
                    logger.Verbose("Updater is shutting down.");
                    break;
                }
                catch (Exception ex)
                {
                    logger.Error("Error in updater: " + ex.GetFlatFullInfo("\n"));
                    errorHandler(ex);
                }
            }
        }


        public async Task DisposeAsync()
        {
            // The flag is set only after the loop ends, so concurrent calls can both reach Cancel.
            if (disposed) {
                return;
            }

            cts.Cancel();
            try
            {
                // Waits for the loop to exit before disposing the token source that it uses;
                // exceptions are swallowed.
                await loopTask.ConfigureAwait(false);
            }
            catch
            {
                // ignore
            }
            cts.Dispose();
            disposed = true;
        }


        public void Dispose()
        {
            // Blocks the calling thread until the loop has stopped.
            DisposeAsync().GetAwaiter().GetResult();
        }
    }

}
