/*
 * Merges any number of observable sequences into one thread-safe FIFO queue, which consumers drain
 * synchronously: blocking, with a timeout or with cancellation. Items from the subscribed
 * sequences and from direct Add calls go into the same queue in arrival order. Dispose ends the
 * subscription first and then disposes the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;

namespace Dordetec.Dranetra.Devices.ControlPatterns
{
    public class SubscribingCollection<T> : IDisposable
    {
        private readonly IDisposable subscription;
        private readonly BlockingCollection<T> collection;
        private bool disposed;

        public SubscribingCollection(params IObservable<T>[] sequences)
        {
            collection = new BlockingCollection<T>(new ConcurrentQueue<T>());
            // Only an OnNext handler is given, so completion of the merged sequences leaves the
            // queue open, and Take on an empty queue keeps waiting.
            subscription = sequences.Merge().Subscribe(o => collection.Add(o));
        }

        public T Take()
        {
            return collection.Take();
        }

        public T Take(CancellationToken token)
        {
            return collection.Take(token);
        }

        public bool TryTake(out T occ)
        {
            return collection.TryTake(out occ);
        }

        public bool TryTake(out T occ, int timeout)
        {
            return collection.TryTake(out occ, timeout);
        }

        public bool TryTake(out T occ, TimeSpan timeout)
        {
            return collection.TryTake(out occ, timeout);
        }

        public bool TryTake(out T occ, int timeout, CancellationToken token)
        {
            return collection.TryTake(out occ, timeout, token);
        }

        public bool TryTake(out T occ, TimeSpan timeout, CancellationToken token)
        {
            // The timeout is cut to whole milliseconds, so 1.9 ms becomes 1.
            return collection.TryTake(out occ, (int) timeout.TotalMilliseconds, token);
        }

        public void Add(T occ)
        {
            collection.Add(occ);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
            {
                // Ending the subscription before disposing the queue stops the sequences from
                // adding items to a disposed collection.
                subscription.Dispose();
                collection.Dispose();
            }
            disposed = true;
        }

        ~SubscribingCollection()
        {
            Dispose(false);
        }
    }
}
