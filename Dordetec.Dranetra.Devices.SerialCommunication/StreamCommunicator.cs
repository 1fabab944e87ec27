/*
 * Sends a request over a stream obtained from a provider, then reads the reply into a shared
 * parsing buffer until a parser session reports a result. A single-slot semaphore guards the
 * stream and active-session fields, but it is held only while the session is claimed and released,
 * not during the writes and reads. ConnectAsync must run before QueryAsync. Only one query runs at
 * a time: a concurrent call throws instead of waiting. DisconnectAsync refuses to run while a
 * query is in progress.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Dordetec.ControlPatterns.Primitives;
using Dordetec.Logging.Interfaces;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    /// <summary>
    /// Implements <see cref="IQueryingCommunicator{TRequest,TParsingInput,TResponse}"/> using
    /// <see cref="Stream"/> from the underlying <see cref="IStreamProvider"/>.
    /// </summary>
    public class StreamCommunicator : IQueryingCommunicator<byte[], byte, object>
    {
        private readonly IStreamProvider provider;
        /// <summary>
        /// Read buffer of readBufferSize bytes. It is reused by every query, which works because
        /// only one query can be active at once.
        /// </summary>
        private readonly byte[] buffer;
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        private Stream stream;
        /// <summary>
        /// Non-null while a query is running; this is what marks the communicator as busy.
        /// </summary>
        private IBufferParsingSession session;
        private readonly IParsingBuffer<byte> parsingBuffer;
        private readonly ILogger logger;

        /// <summary>
        /// Creates the instance.
        /// </summary>
        public StreamCommunicator(IStreamProvider provider, IParsingBuffer<byte> parsingBuffer, int readBufferSize, ILogger logger)
        {
            this.provider = provider;
            buffer = new byte[readBufferSize];
            this.parsingBuffer = parsingBuffer;
            this.logger = logger;
        }

        /// <inheritdoc />
        public async Task ConnectAsync(CancellationToken token)
        {
            using (await semaphore.LockAsync(token).ConfigureAwait(false))
            {
                // Connecting twice is a no-op, so the provider is asked for a stream only once.
                if (stream != null)
                {
                    return;
                }
                stream = await provider.AcquireAsync(token).ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        public async Task DisconnectAsync(CancellationToken token)
        {
            using (await semaphore.LockAsync(token).ConfigureAwait(false))
            {
                if (stream == null)
                {
                    return;
                }
                // Disconnecting throws rather than releasing the stream while a query still reads
                // from it.
                if (session != null)
                {
                    throw new InvalidOperationException("Cannot disconnect while operating");
                }
                await provider.ReleaseAsync(stream, token).ConfigureAwait(false);
                stream = null;
            }
        }

        /// <inheritdoc />
        public async Task<T> QueryAsync<T>(byte[] data, BufferParser<byte, T> parser, CancellationToken token)
        {
            IBufferParsingSession<T> currentSession;
            using (await semaphore.LockAsync(token).ConfigureAwait(false))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("Cannot operate while not connected");
                }
                if (session != null)
                {
                    throw new InvalidOperationException("The communicator is busy");
                }
                // The parser builds a session bound to the shared parsing buffer; storing it in
                // the field claims the communicator.
                currentSession = parser(parsingBuffer);
                session = currentSession;
            }
            try
            {
                await stream.WriteAsync(data, 0, data.Length, token).ConfigureAwait(false);
                await stream.FlushAsync(token).ConfigureAwait(false);
                if (session.LogOutcoming)
                {
                    logger.Verbose($"Sending: {data.GetFriendlyAscii()}");
                }
                // Bytes left in the buffer from earlier exchanges are dropped before the reply is
                // read, so the parser sees only data read by this query.
                parsingBuffer.Clear();
                while (!currentSession.HasResult)
                {
                    var readCount = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false);
                    if (session.LogIncoming)
                    {
                        logger.Verbose($"Received: {buffer.Take(readCount).GetFriendlyAscii()}");
                    }
                    if (readCount > 0)
                    {
                        parsingBuffer.PushBack(buffer, 0, readCount);
                        currentSession.ProcessNewData();
                    }
                    else
                    {
                        // A zero-byte read means end of stream; the session gets one chance to
                        // produce a result from the data it already holds.
                        currentSession.ProcessEndOfData();
                    }
                    if (currentSession.HasResult)
                    {
                        continue;
                    }
                    // Reaching here with a positive count means more data is needed, so the loop
                    // reads again. With a zero count, no more data can arrive.
                    if (readCount == 0)
                    {
                        throw new Exception("Reached the end of the stream");
                    }
                }
                return currentSession.Result;
            }
            finally
            {
                // The lock is taken without the caller's token, so cleanup still happens after
                // cancellation.
                using (await semaphore.LockAsync().ConfigureAwait(false))
                {
                    // The field is cleared only if it still holds this query's session, while the
                    // session is disposed in every case.
                    if (session == currentSession)
                    {
                        session = null;
                    }
                    currentSession.Dispose();
                }
            }
        }
    }
}
