/*
 * Retries a failed query by reconnecting the inner communicator. After a failure it walks a fresh
 * sequence of backoff delays, and for each delay it waits, disconnects, connects and queries
 * again, returning the first success. A failure in any of these steps moves on to the next delay,
 * and once the sequence runs out the most recent failure is thrown. Cancellation of the caller's
 * token stops the process at once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Dordetec.Logging.Interfaces;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    public class ReconnectingCommunicator<TTrans, TRec, TResult> : IQueryingCommunicator<TTrans, TRec, TResult>
    {
        private readonly IQueryingCommunicator<TTrans, TRec, TResult> inner;
        /// <summary>
        /// Called once per failed query, so every query starts a new backoff sequence; its length
        /// bounds the retries, e.g. two delays allow at most three attempts in total.
        /// </summary>
        private readonly Func<IEnumerable<TimeSpan>> backoffsProvider;
        private readonly ILogger logger;

        public ReconnectingCommunicator(IQueryingCommunicator<TTrans, TRec, TResult> inner, Func<IEnumerable<TimeSpan>> backoffsProvider, ILogger logger)
        {
            this.inner = inner;
            this.backoffsProvider = backoffsProvider;
            this.logger = logger;
        }

        public async Task<T> QueryAsync<T>(TTrans data, BufferParser<TRec, T> parser, CancellationToken token) where T : TResult
        {
            try
            {
                return await inner.QueryAsync(data, parser, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when(token.IsCancellationRequested)
            {
                // Cancellation requested by the caller is passed on without retrying; an
                // OperationCanceledException while the token is not set is treated as an ordinary
                // failure.
                throw;
            }
            catch (Exception e)
            {
                var lastException = e;

                foreach (var backoff in backoffsProvider())
                {
                    try
                    {
                        logger.Warning($"Caught {lastException.GetFlatMessage("\n")}. Backing off for {backoff}.");
                        await Task.Delay(backoff, token).ConfigureAwait(false);
                    
                        logger.Info("Disconnecting");
                        await inner.DisconnectAsync(token).ConfigureAwait(false);

                        logger.Info("Connecting again");
                        await inner.ConnectAsync(token).ConfigureAwait(false);

                        logger.Info("Retrying");
                        return await inner.QueryAsync(data, parser, token).ConfigureAwait(false);
                    }
                    catch(OperationCanceledException) when(token.IsCancellationRequested)
                    {
                        throw;
                    }
                    catch (Exception e2)
                    {
                        lastException = e2;
                    }
                }

                logger.Error("Could not back off anymore.");
                // With an empty backoff sequence this is the original exception, rethrown without
                // any retry.
                throw lastException;
            }
        }

        public Task ConnectAsync(CancellationToken token)
        {
            return inner.ConnectAsync(token);
        }

        public Task DisconnectAsync(CancellationToken token)
        {
            return inner.DisconnectAsync(token);
        }
    }
}
