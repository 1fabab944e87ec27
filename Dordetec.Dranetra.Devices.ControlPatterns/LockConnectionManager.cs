/*
 * Serializes connect and disconnect requests for one device with a lock on a caller-supplied
 * object, and publishes the state through a BehaviorSubject that starts at Disconnected. Each
 * public call runs on the thread pool. Under the lock it checks the state, then starts the
 * configured procedure or joins one already running, and obtains a Task from ExecuteAsync before
 * leaving. Since C# forbids await inside a lock block, that Task is awaited outside the lock,
 * which is taken again only to write the final state.
 */
namespace Dordetec.Dranetra.Devices.ControlPatterns
{
    using System;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Reactive.Threading.Tasks;
    using System.Threading;
    using System.Threading.Tasks;
    using global::Dranetra.Devices;

    using TaskProvider = Dordetec.ControlPatterns.Primitives.TaskProvider;

    /// <summary>
    /// Uses a lock on a given object for synchronization.
    /// </summary>
    public class LockConnectionManager : IObservableConnectable, IDisposable
    {
        /// <summary>
        /// Every state change in this class happens while this object is locked; the lock has no
        /// timeout, so time spent waiting here is not bounded by the token.
        /// </summary>
        private readonly object mutex;
        private readonly TaskProvider connectingProcedure;
        private readonly TaskProvider disconnectingProcedure;
        private readonly int connectingTimeout;
        private readonly int disconnectingTimeout;
        /// <summary>
        /// Backs ConnectionState and replays the current value to each subscriber, so joining
        /// callers see the state they joined in before any change.
        /// </summary>
        private readonly BehaviorSubject<ConnectionState> connectionStateSequence = new BehaviorSubject<ConnectionState>(ConnectionState.Disconnected);
        /// <summary>
        /// Shared by all calls; a failure published here ends every ExecuteAsync waiting at that
        /// moment.
        /// </summary>
        private readonly Subject<ErrorOccurrence> errors = new Subject<ErrorOccurrence>();
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="LockConnectionManager"/> instance.
        /// </summary>
        /// <param name="mutex">The object that is locked to control its work. Lock this object when accessing the device (not that you must wrap any code that uses the device directly to restrict the usage of the lock in other components).</param>
        /// <param name="connectingProcedure">The procedure, that connects the device. If left empty, an instant connect procedure will be used instead.</param>
        /// <param name="disconnectingProcedure">The procedure, that disconnects the device. If left empty, an instant disconnect procedure will be used instead.</param>
        /// <param name="connectingTimeout">Determines, how much time should connecting take, before this instance throws a timeout exception.</param>
        /// <param name="disconnectingTimeout">Determines, how much time should disconnecting take, before this instance throws a timeout exception.</param>
        public LockConnectionManager(object mutex, TaskProvider connectingProcedure, TaskProvider disconnectingProcedure, int connectingTimeout, int disconnectingTimeout)
        {
            this.mutex = mutex;
            this.connectingProcedure = connectingProcedure;
            this.disconnectingProcedure = disconnectingProcedure;
            this.connectingTimeout = connectingTimeout;
            this.disconnectingTimeout = disconnectingTimeout;
        }

        public Task ConnectAsync() =>
            Task.Run(async () =>
            {
                // The timer starts before the lock is taken, so lock waiting counts against
                // connectingTimeout even though the wait itself cannot be cancelled.
                using (CancellationTokenSource cts = new CancellationTokenSource(connectingTimeout))
                {
                    bool connect;

                    Task executable;
                    // Covers the state check, the state write and the start of the work, and ends
                    // before the work is awaited.
                    lock (mutex)
                    {
                        // Disconnected starts an attempt, Connecting joins it, Connected returns
                        // at once, Disconnecting is refused.
                        switch (ConnectionState)
                        {
                            case ConnectionState.Disconnected:
                                if (InstantConnect)
                                {
                                    ConnectionState = ConnectionState.Connected;
                                    return;
                                }

                                connect = true;
                                // Published while still locked so later callers fall into the
                                // Connecting case and join this attempt.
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
                            // Defer calls the procedure when ExecuteAsync subscribes, which
                            // happens before ExecuteAsync first yields, so the procedure starts
                            // while the lock is held.
                            success = Observable.Defer(() => connectingProcedure.Invoke(cts.Token).ToObservable().Select(_ => BlankOccurrence.Instance));
                        }
                        else
                        {
                            // Joiners wait for Connected; the replayed Connecting value is
                            // filtered out.
                            success = connectionStateSequence.FirstAsync(cs => cs == ConnectionState.Connected).Select(_ => BlankOccurrence.Instance);
                        }

                        // Only the Task is created here; it is awaited outside the lock below.
                        executable = ExecuteAsync(success, string.Format("Connect timed out ({0}ms).", connectingTimeout), cts);
                    }

                    try
                    {
                        await executable.ConfigureAwait(false);

                        // Only the caller that ran the procedure writes the final state.
                        if (connect)
                        {
                            lock (mutex)
                            {
                                ConnectionState = ConnectionState.Connected;
                            }
                        }
                    }
                    catch
                    {
                        // A failed or timed-out attempt goes back to Disconnected so a later call
                        // can retry, then the exception is rethrown.
                        if (connect)
                        {
                            lock (mutex)
                            {
                                ConnectionState = ConnectionState.Disconnected;
                            }
                        }

                        throw;
                    }
                }
            });

        public Task DisconnectAsync() =>
            Task.Run(async () =>
            {
                // Same flow as ConnectAsync with the roles swapped; Disconnected returns,
                // Disconnecting joins, Connected starts the procedure, Connecting is refused.
                using (CancellationTokenSource cts = new CancellationTokenSource(disconnectingTimeout))
                {
                    bool disconnect;

                    Task executable;
                    lock (mutex)
                    {
                        switch (ConnectionState)
                        {
                            case ConnectionState.Disconnected:
                                return;

                            case ConnectionState.Disconnecting:
                                disconnect = false;
                                break;

                            case ConnectionState.Connected:
                                if (InstantDisconnect)
                                {
                                    ConnectionState = ConnectionState.Disconnected;
                                    return;
                                }

                                disconnect = true;
                                // Published while still locked so later callers join this
                                // disconnect.
                                ConnectionState = ConnectionState.Disconnecting;
                                break;

                            case ConnectionState.Connecting:
                                throw new Exception("Cannot disconnect while connecting.");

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
                            // skipped.
                            success = connectionStateSequence.FirstAsync(cs => cs == ConnectionState.Disconnected).Select(_ => BlankOccurrence.Instance);
                        }

                        executable = ExecuteAsync(success, string.Format("Disconnect timed out ({0}ms).", disconnectingTimeout), cts);

                    }

                    try
                    {
                        await executable.ConfigureAwait(false);

                        if (disconnect)
                        {
                            lock (mutex)
                            {
                                ConnectionState = ConnectionState.Disconnected;
                            }
                        }
                    }
                    catch
                    {
                        if (disconnect)
                        {
                            // After a failed disconnect the state returns to Connected so a later
                            // call can try again.
                            lock (mutex)
                            {
                                ConnectionState = ConnectionState.Connected;
                            }
                        }

                        throw;
                    }
                }
            });

        /// <summary>
        /// Completes with the first item from success or the shared errors subject, whichever comes
        /// first, and maps each outcome to an exception.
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
                // FirstAsync takes one item, ObserveOn delivers it on a new thread rather than the
                // emitting one, and ToTask ties the wait to the timeout token.
                result = await success
                    .Merge<IOccurrence>(errors)
                    .FirstAsync()
                    .ObserveOn(NewThreadScheduler.Default)
                    .ToTask(cts.Token)
                    .ConfigureAwait(false);

                // An ErrorOccurrence here came from another call's failure, so this caller fails
                // with the same occurrence.
                if (result is ErrorOccurrence)
                    throw new OccurrenceException(result);
            }
            catch (OccurrenceException)
            {
                throw;
            }
            catch (OperationCanceledException)
            {
                // Any cancellation of the token, normally the timeout, becomes an Exception
                // carrying timeoutMessage; nothing is published on errors in this case.
                throw new Exception(timeoutMessage);
            }
            catch (Exception e)
            {
                // Other failures are published on errors under the lock, so callers joined to this
                // operation fail as well, and are then thrown as OccurrenceException.
                ErrorOccurrence eo = new ErrorOccurrence(e.Message, true);
                lock (mutex)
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
        /// Disposes both subjects once; the flag makes repeated calls no-ops, and the mutex object
        /// is left to its owner.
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
        /// The finalizer path only sets the flag.
        /// </summary>
        ~LockConnectionManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// A null procedure skips the intermediate state and switches directly.
        /// </summary>
        private bool InstantConnect => connectingProcedure == null;

        private bool InstantDisconnect => disconnectingProcedure == null;

        public IObservable<ConnectionState> ConnectionStateSequence => connectionStateSequence.AsObservable();

        /// <summary>
        /// The setter publishes to every ConnectionStateSequence subscriber; in this class it is
        /// called only while the mutex is locked.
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
    }
}
