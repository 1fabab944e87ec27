using System;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Disposables;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Dordetec.Logging.Interfaces;


namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    /// <summary>Throttles requests given to the communicator.</summary>
    /// <typeparam name="TTrans">The data type for the outgoing messages.</typeparam>
    /// <typeparam name="TRec">The data type for the incomming messages.</typeparam>
    public class Throttler<TTrans, TRec> : ICommunicator<TTrans, TRec>, IDisposable
        where TRec : class
    {
        #region Dependencyt setters and private members

        /// <summary>The communciator, through wich the messages are to be sent.</summary>
        private readonly ICommunicator<TTrans, TRec> communicator;

        /// <summary>The length of the messages queue.</summary>
        private readonly int queueLength;

        /// <summary>Sinchronization lock for the counter.</summary>
        private object theLock;

        /// <summary>The number of messages currentlty wAtting to tea serviced.</summary>
        private int count;

        /// <summary>A ManualResetEvent, which is coming to live after some cooldown.</summary>
        private readonly Subject<ManualResetEvent> awaiters;

        /// <summary>A subscription to IObservable connecting <seealso cref="Subject{ManualResetEvent}" /> with the Timer
        /// event.</summary>
        private readonly IDisposable subscription;

        /// <summary>The timer, wich servs the pleace of throttling.</summary>
        private readonly System.Timers.Timer timer;

        /// <summary>The logger.</summary>
        private readonly ILogger logger;

        /// <summary>The method to format data going out of the communicator for debug
        /// purpose.</summary>
        private readonly Func<TTrans, string> transFormatter;

        /// <summary>The method to format data coming to the communicator for debug
        /// purposes.</summary>
        private readonly Func<TRec, string> recFormatter;

        /// <summary>Indicates whether the instance has already been disposed.</summary>
        private bool disposed;

        /// <summary>Cancelled by Dispose, which releases the requests still waiting for their
        /// signal.</summary>
        private readonly CancellationTokenSource disposal = new CancellationTokenSource();
        #endregion

        /// <summary>Initializes a new instance of the
        /// <see cref="Throttler{TTrans, TRec}" /> class.</summary>
        /// <param name="communicator">The communicator.</param>
        /// <param name="queueLength">Length of the queue.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="transFormatter">The formatter of incomming messages for debug
        /// puprose.</param>
        /// <param name="recFormatter">The formatter of outgoing messages for debug
        /// purpose.</param>
        public Throttler(ICommunicator<TTrans, TRec> communicator, int queueLength,
            ILogger logger, Func<TTrans, string> transFormatter,
                Func<TRec, string> recFormatter)
        {
            this.communicator = communicator;
            this.queueLength = queueLength;
            this.logger = logger;
            this.transFormatter = transFormatter;
            this.recFormatter = recFormatter;

            theLock = new object();
            count = 0;
            awaiters = new Subject<ManualResetEvent>();

            // The interval is RequiredCooldown in milliseconds. AutoReset is off, so each
            // completed request yields exactly one tick. The timer stays disabled until the first
            // request finishes.
            timer = new System.Timers.Timer(communicator.RequiredCooldown)
                { AutoReset = false, Enabled = false };

            // We use StartWith for the first event a have it fired in the way, that
            // when it is subscribed to it already has elements for zipping operation.
            // That's why we trow out the first One in Zip ...
            var ticks = Observable.FromEventPattern<
                global::System.Timers.ElapsedEventHandler,
                    global::System.Timers.ElapsedEventArgs>
                        (h => timer.Elapsed += h, h => timer.Elapsed -= h,
                          TaskPoolScheduler.Default)
                            .Select(_ => Unit.Default).StartWith(Unit.Default);

            // Zip pairs the n-th tick with the n-th queued signal and releases that signal. Thanks
            // to StartWith, the first request goes out at once. Every later one needs a timer
            // tick, and a tick comes only after the previous request has finished, so at most one
            // request is with the communicator at a time.
            subscription = ticks.Zip(awaiters, (f, a) => a).Subscribe(a => a.Set());
        }

        #region ICommunicator<TTrans,TRec> Members

        /// <summary>Opens communication at the physical level.</summary>
        /// <exception cref="CommunicationErrorException{TTrans,TRec}"></exception>
        public void Connect()
        {
            communicator.Connect();
        }

        /// <summary>Close communication at the physical level.</summary>
        /// <exception cref="CommunicationErrorException{TTrans,TRec}"></exception>
        public void Disconnect()
        {
            communicator.Disconnect();
        }

        /// <summary>Writes and awaits answer from comport.</summary>
        /// <param name="data">The data to write.</param>
        /// <param name="parser">The parser, responsible for matching incoming data
        ///             patterns with data items, which client is waiting for.</param>
        /// <returns>A task with result of reading operation (not neceserelly
        ///             <seealso cref="ControlPatterns.Primitives.Try{T}" />.</returns>
        /// <remarks>The implementation firs checks if quantity in throttling query is
        /// exeeded, and if it is fails. In the otherwise it pre-increments the counter and
        /// schedules itself in the pipeline of <seealso cref="ManualResetEvent" /> ready to
        /// arrive upon the request in <see cref="Subject{ManualResetEvent}" />.</remarks>
        /// <exception cref="Exception">Too many requests. </exception>
        public async Task<TRec> WriteAwaitReplyAsync(TTrans data,
            IParser<TRec> parser)
        {
            var guid = Guid.NewGuid();
            var inout = string.Format("{0} {1}", transFormatter(data), guid);

            ManualResetEvent signal = null;

            await Task.Run(() => {
                lock (theLock) {
                    // count includes queued requests and the one in flight, so queueLength limits
                    // both together. When the limit is reached, the exception is raised through
                    // the await below, before the try block, so count is not decremented for a
                    // rejected request.
                    if (count >= queueLength) {
                        throw new Exception("Too many requests.");
                    }
                    ++count;

                    signal = new ManualResetEvent(false);
                    // Publishing under the lock keeps the order of signals in Zip the same as the
                    // order in which requests were admitted.
                    awaiters.OnNext(signal);
                }

                // This blocks a pool thread until Zip sets the signal, which is why the wait runs
                // inside Task.Run and not on the caller's thread. A request still waiting when the
                // throttler is disposed fails instead of waiting forever.
                if (WaitHandle.WaitAny(new[] { signal, disposal.Token.WaitHandle }) == 1) {
                    signal.Dispose();
                    throw new ObjectDisposedException(nameof(Throttler<TTrans, TRec>));
                }
            });

            try {
                return await communicator.WriteAwaitReplyAsync(data, parser)
                    .ConfigureAwait(false);
            } finally {
                lock (theLock) {
                    // The decrement runs whether the communicator call succeeds or throws, so
                    // failed requests free their place and still start the cooldown.
                    --count;
                    // The cooldown counts from the end of a request, not its start. For example,
                    // with a cooldown of 500 and request A ending at t=0, a queued request B is
                    // released at about t=500. If no request is waiting, Zip keeps the tick, and
                    // the next request goes out without further delay.
                    timer.Start();
                }

                // By now Zip has already set the signal, and nothing else holds it.
                signal.Dispose();
            }
        }

        /// <summary>Resets Error counter.</summary>
        public void ResetErrors()
        {
            communicator.ResetErrors();
        }
        #endregion

        #region RequiredCooldown

        /// <summary>Required cooldown after sending request to the device trough the
        ///            physical connection.</summary>
        /// <value>The specific cooldown.</value>
        public int RequiredCooldown
        {
            get { return communicator.RequiredCooldown; }
        }
        #endregion

        #region IDisposable

        /// <summary>Default implementation of IDisposable.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Dispose(bool)

        /// <summary>Disposes all disposable fields.</summary>
        /// <param name="disposing">Indicates whether Dispose is called from finalizer
        ///            method or from the public Dispose method.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) {
                return;
            }

            if (disposing) {
                // Disposing the subscription also removes the Elapsed handler that
                // FromEventPattern attached.
                disposal.Cancel();
                subscription.Dispose();
                timer.Dispose();
            }

            disposed = true;
        }
        #endregion

        #region Finalizer
        ~Throttler()
        {
            Dispose(false);
        }
        #endregion
    }

}
