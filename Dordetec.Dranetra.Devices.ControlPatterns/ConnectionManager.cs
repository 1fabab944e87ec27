/*
 * Serializes connect and disconnect requests for one device through a caller-supplied
 * SemaphoreSlim, and publishes the connection state through a BehaviorSubject that starts at
 * Disconnected. ConnectAsync and DisconnectAsync check the state under the semaphore. Each then
 * either starts the configured procedure or joins one already running, and passes the outcome to
 * ExecuteAsync, which races it against the shared errors subject under a timeout token. The
 * semaphore is released while the work runs and taken again briefly to write the final state, so
 * other callers can see the intermediate state and join.
 */
namespace Dordetec.Dranetra.Devices.ControlPatterns
{
    using System;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Reactive.Threading.Tasks;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using global::Dranetra.Devices;
    using Dordetec.ControlPatterns.Primitives;

    using TaskProvider = Dordetec.ControlPatterns.Primitives.TaskProvider;

    /// <summary>
    /// Uses a <see cref="SemaphoreSlim"/> object for synchronization.
    /// </summary>
    public class ConnectionManager : IObservableConnectable, IDisposable
    {
        /// <summary>
        /// Guards every read-decide-write of the connection state in this class; it comes from
        /// outside and is never disposed here.
        /// </summary>
        private readonly SemaphoreSlim semaphore;
        private readonly TaskProvider connectingProcedure;
        private readonly TaskProvider disconnectingProcedure;
        /// <summary>
        /// Timeouts in milliseconds; each one covers the whole call, including the wait for the
        /// semaphore, because the token source is created before the lock is requested.
        /// </summary>
        private readonly int connectingTimeout;
        private readonly int disconnectingTimeout;
        /// <summary>
        /// Backs the ConnectionState property and replays the current value to each new subscriber,
        /// which is why a joining caller's filter first sees the state it joined in.
        /// </summary>
        private readonly BehaviorSubject<ConnectionState> connectionStateSequence = new BehaviorSubject<ConnectionState>(ConnectionState.Disconnected);
        /// <summary>
        /// Shared by all calls: each ExecuteAsync merges this subject into its own wait, so a
        /// failure published by one call ends every call waiting at that moment.
        /// </summary>
        private readonly Subject<ErrorOccurrence> errors = new Subject<ErrorOccurrence>();
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionManager"/> instance.
        /// </summary>
        /// <param name="semaphore">The <see cref="SemaphoreSlim"/> that controls its work. Lock access to this semaphore when accessing the device (not that you must wrap any code that uses the device directly to restrict the usage of the semaphore in other components).</param>
        /// <param name="connectingProcedure">The procedure, that connects the device. If left empty, an instant connect procedure will be used instead.</param>
        /// <param name="disconnectingProcedure">The procedure, that disconnects the device. If left empty, an instant disconnect procedure will be used instead.</param>
        /// <param name="connectingTimeout">Determines, how much time should connecting take, before this instance throws a timeout exception.</param>
        /// <param name="disconnectingTimeout">Determines, how much time should disconnecting take, before this instance throws a timeout exception.</param>
        public ConnectionManager(SemaphoreSlim semaphore, TaskProvider connectingProcedure, TaskProvider disconnectingProcedure, int connectingTimeout, int disconnectingTimeout)
        {
            this.semaphore = semaphore;
            this.connectingProcedure = connectingProcedure;
            this.disconnectingProcedure = disconnectingProcedure;
            this.connectingTimeout = connectingTimeout;
            this.disconnectingTimeout = disconnectingTimeout;
        }

        /// <summary>
        /// Copies the same five settings from a ConnectionManagerBuildInfo that the public
        /// constructor takes as parameters.
        /// </summary>
        internal ConnectionManager(ConnectionManagerBuildInfo info)
        {
            semaphore = info.Semaphore;
            connectingProcedure = info.ConnectingProcedure;
            disconnectingProcedure = info.DisconnectingProcedure;
            connectingTimeout = info.ConnectingTimeout;
            disconnectingTimeout = info.DisconnectingTimeout;
        }

        /// <summary>
        /// A null procedure makes the transition immediate, with no intermediate Connecting state
        /// published.
        /// </summary>
        private bool InstantConnect => connectingProcedure == null;

        private bool InstantDisconnect => disconnectingProcedure == null;

        public IObservable<ConnectionState> ConnectionStateSequence => connectionStateSequence.AsObservable();

        /// <summary>
        /// The setter pushes the new state to all ConnectionStateSequence subscribers; in this
        /// class it is set only while the semaphore is held.
        /// </summary>
        public ConnectionState ConnectionState
        {
            get
            {
                return connectionStateSequence.Value;
            }

            private set
            {
                connectionStateSequence.OnNext(value);
            }
        }

        public bool IsConnected => ConnectionState == ConnectionState.Connected;

        public async Task ConnectAsync()
        {
             // The timer starts here, so a 5000 ms timeout that spends 1000 ms waiting for the
             // semaphore leaves about 4000 ms for the procedure itself.
             using (CancellationTokenSource cts = new CancellationTokenSource(connectingTimeout))
             {
                 // Held only for the state check, the state write and the start of the work; the
                 // finally below releases it before the work is awaited.
                 IDisposable semaphoreHolder = await semaphore.LockAsync(cts.Token).ConfigureAwait(false);
                 bool connect;

                 Task executable;
                 try
                 {
                     // Disconnected starts a new attempt, Connecting joins the running one,
                     // Connected returns at once, and Disconnecting is refused with an exception.
                     switch (ConnectionState)
                     {
                         case ConnectionState.Disconnected:
                             if (InstantConnect)
                             {
                                 ConnectionState = ConnectionState.Connected;
                                 return;
                             }

                             connect = true;
                             // Published before the semaphore is released, so callers arriving
                             // later fall into the Connecting case and join this attempt instead
                             // of starting another.
                             ConnectionState = ConnectionState.Connecting;
                             break;

                         case ConnectionState.Disconnecting:
                             throw new Exception("Cannot connect while disconnecting.");
                         case ConnectionState.Connected:
                             return;

                         case ConnectionState.Connecting:
                             connect = false;
                             break;

                         default:
                             throw new Exception($"Unsuported state: {ConnectionState}");
                     }

                     IObservable<BlankOccurrence> success;
                     if (connect)
                     {
                         // Defer calls the procedure only when ExecuteAsync subscribes, which
                         // happens before ExecuteAsync first yields and therefore while the
                         // semaphore is still held; the procedure gets the timeout token.
                         success = Observable.Defer(() => connectingProcedure.Invoke(cts.Token).ToObservable().Select(_ => BlankOccurrence.Instance));
                     }
                     else
                     {
                         // A joining caller waits for the state stream to report Connected; the
                         // replayed Connecting value does not pass the filter.
                         success = connectionStateSequence.FirstAsync(cs => cs == ConnectionState.Connected).Select(_ => BlankOccurrence.Instance);
                     }

                     // ExecuteAsync returns its Task at its first await, so the release in the
                     // finally does not wait for the connection to finish.
                     executable = ExecuteAsync(success, string.Format("Connect timed out ({0}ms).", connectingTimeout), cts);
                 }
                 finally
                 {
                     // Releasing before the await lets other callers, and ExecuteAsync's error
                     // path, take the semaphore while the procedure runs.
                     semaphoreHolder?.Dispose();
                 }

                 try
                 {
                     await executable.ConfigureAwait(false);

                     // Only the caller that ran the procedure writes the final state; joiners just
                     // observe it through the stream.
                     if (connect)
                     {
                         using (await semaphore.LockAsync().ConfigureAwait(false))
                         {
                             ConnectionState = ConnectionState.Connected;
                         }
                     }
                 }
                 catch
                 {
                     // A failed or timed-out attempt returns the state to Disconnected so a later
                     // ConnectAsync can start over; the original exception is then rethrown.
                     if (connect)
                     {
                         using (await semaphore.LockAsync().ConfigureAwait(false))
                         {
                             ConnectionState = ConnectionState.Disconnected;
                         }
                     }

                     throw;
                 }
             }
        }

        public async Task DisconnectAsync()
        {
            // Mirrors ConnectAsync with the roles swapped, and disconnectingTimeout likewise
            // covers the semaphore wait.
            using (CancellationTokenSource cts = new CancellationTokenSource(disconnectingTimeout))
            {
                IDisposable semaphoreHolder = await semaphore.LockAsync(cts.Token).ConfigureAwait(false);
                bool disconnect;

                Task executable;
                try
                {
                    // Connected starts a disconnect, Disconnecting joins it, Disconnected returns
                    // at once, and Connecting is refused.
                    switch (ConnectionState)
                    {
                        case ConnectionState.Connected:
                            if (InstantDisconnect)
                            {
                                ConnectionState = ConnectionState.Disconnected;
                                return;
                            }

                            disconnect = true;
                            // Published before release so later callers join this disconnect
                            // rather than start another.
                            ConnectionState = ConnectionState.Disconnecting;
                            break;

                        case ConnectionState.Connecting:
                            throw new Exception("Cannot disconnect while connecting.");

                        case ConnectionState.Disconnected:
                            return;

                        case ConnectionState.Disconnecting:
                            disconnect = false;
                            break;

                        default:
                            throw new Exception($"Unsuported state: {ConnectionState}");
                    }

                    IObservable<BlankOccurrence> success;
                    if (disconnect)
                    {
                        success = Observable.Defer(() => disconnectingProcedure.Invoke(cts.Token).ToObservable().Select(_ => BlankOccurrence.Instance));
                    }
                    else
                    {
                        // Joiners wait for Disconnected; the replayed Disconnecting value is
                        // skipped by the filter.
                        success = connectionStateSequence.FirstAsync(cs => cs == ConnectionState.Disconnected).Select(_ => BlankOccurrence.Instance);
                    }

                    executable = ExecuteAsync(success, string.Format("Disconnect timed out ({0}ms).", disconnectingTimeout), cts);
                }
                finally
                {
                    semaphoreHolder?.Dispose();
                }

                try
                {
                    await executable.ConfigureAwait(false);

                    if (disconnect)
                    {
                        using (await semaphore.LockAsync().ConfigureAwait(false))
                        {
                            ConnectionState = ConnectionState.Disconnected;
                        }
                    }
                }
                catch
                {
                    // After a failed disconnect the state returns to Connected before rethrowing,
                    // so a later DisconnectAsync can try again.
                    if (disconnect)
                    {
                        using (await semaphore.LockAsync().ConfigureAwait(false))
                        {
                            ConnectionState = ConnectionState.Connected;
                        }
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Completes with the first item from either success or the shared errors subject, turning
        /// each kind of outcome into a specific exception.
        /// </summary>
        private async Task ExecuteAsync(IObservable<BlankOccurrence> success, string timeoutMessage, CancellationTokenSource cts)
        {
            IOccurrence result = null;
            errors.Do(e =>
            {
                result = e;
                cts.Cancel();
            });

            try
            {
                // FirstAsync takes one item, ObserveOn delivers it on a new thread instead of the
                // thread that emitted it, and ToTask binds the wait to the timeout token.
                result = await success
                    .Merge<IOccurrence>(errors)
                    .FirstAsync()
                    .ObserveOn(NewThreadScheduler.Default)
                    .ToTask(cts.Token)
                    .ConfigureAwait(false);

                // An ErrorOccurrence here was published by another call's failure, so this caller
                // fails with that same occurrence.
                if (result is ErrorOccurrence)
                    throw new OccurrenceException(result);
            }
            catch (OccurrenceException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                // Any cancellation of the token, normally the timeout, becomes a plain Exception
                // with a message such as "Connect timed out (5000ms)." Nothing is published on
                // errors here, so joined callers keep waiting until their own timeout or a later
                // matching state.
                throw new Exception(timeoutMessage);
            }
            catch (Exception e)
            {
                // Other failures, such as the procedure's task faulting, become an
                // ErrorOccurrence. It is published on errors under the semaphore so that joined
                // callers fail with it too, and then thrown as OccurrenceException.
                ErrorOccurrence eo = new ErrorOccurrence(e.Message, true);
                using (await semaphore.LockAsync().ConfigureAwait(false))
                {
                    errors.OnNext(eo);
                }

                throw new OccurrenceException(eo);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes both subjects, after which state and error publishing can no longer be used;
        /// the flag turns repeated calls into no-ops, and the semaphore is left to its owner.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                errors.Dispose();
                connectionStateSequence.Dispose();
            }

            disposed = true;
        }

        /// <summary>
        /// The finalizer path only sets the flag and does not touch the subjects, which are managed
        /// objects.
        /// </summary>
        ~ConnectionManager()
        {
            Dispose(false);
        }
    }
}
