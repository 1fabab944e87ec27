/*
 * Serialises queries to the inner communicator so that only one runs at a time, and bounds how
 * many callers may be running or waiting at once. queueCount, guarded by queueMutex, counts the
 * callers admitted, and a caller that finds it at queueLimit fails immediately. The others wait on
 * accessSemaphore for their turn and decrement the count when they leave, whether they succeed,
 * fail or are cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Dordetec.ControlPatterns.Primitives;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    public class SeparatingCommunicator<TTrans, TRec, TResult>
        : IQueryingCommunicator<TTrans, TRec, TResult>, IDisposable
    {
        private readonly IQueryingCommunicator<TTrans, TRec, TResult> innerCommunicator;
        private readonly int queueLimit;

        private readonly SemaphoreSlim queueMutex = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim accessSemaphore = new SemaphoreSlim(1, 1);

        private int queueCount;
        
        public SeparatingCommunicator(
            IQueryingCommunicator<TTrans, TRec, TResult> innerCommunicator,
            int queueLimit)

        {
            this.innerCommunicator = innerCommunicator;
            this.queueLimit = queueLimit;
        }

        public Task ConnectAsync(CancellationToken token)
        {
            return innerCommunicator.ConnectAsync(token);
        }

        public Task DisconnectAsync(CancellationToken token)
        {
            return innerCommunicator.DisconnectAsync(token);
        }

        public async Task<T> QueryAsync<T>(TTrans data, BufferParser<TRec, T> parser, CancellationToken token)
            where T : TResult
        {
            using (await queueMutex.LockAsync(token).ConfigureAwait(false))
            {
                // E.g. queueLimit 3 admits one running and two waiting queries; a fourth caller
                // throws without waiting.
                if (queueCount == queueLimit)
                {
                    throw new Exception($"Separator overflowed (limit={queueLimit})");
                }
                queueCount++;
            }

            try
            {
                using (await accessSemaphore.LockAsync(token).ConfigureAwait(false))
                {
                    return await innerCommunicator.QueryAsync(data, parser, token).ConfigureAwait(false);
                }
            }
            finally
            {
                // No token is passed here, so a cancelled caller still gives its slot back;
                // otherwise the count would stay raised and the limit would fill up over time.
                using (await queueMutex.LockAsync().ConfigureAwait(false))
                {
                    queueCount--;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed;

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                queueMutex.Dispose();
                accessSemaphore.Dispose();
            }

            disposed = true;
        }

        ~SeparatingCommunicator()
        {
            // The finalizer passes false, so the semaphores are not touched there; the disposed
            // flag makes repeated calls do nothing.
            Dispose(false);
        }
    }
}
