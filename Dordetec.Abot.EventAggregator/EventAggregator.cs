/*
 * Routes payloads by their static type: each type T has at most one registered stream, which is
 * created on first request and removed when its last subscriber unsubscribes. Publish reaches only
 * the stream currently registered for T, so a payload with no registered stream is dropped.
 * Lookup, subscriber counting, removal and delivery all run under the one shared dictionaryMutex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Dordetec.Abot.EventAggregator
{
    public class EventAggregator : IEventAggregator, IDisposable
    {
        private readonly object dictionaryMutex = new object();
        private readonly Dictionary<Type, object> observables = new Dictionary<Type, object>();

        /// <summary>
        /// Wraps a Subject&lt;T&gt; and counts live subscriptions, so the hub can forget a type
        /// once nobody is listening.
        /// </summary>
        private class CountingObservable<T> : IObservable<T>, IDisposable
        {
            private readonly EventAggregator parent;
            private readonly Subject<T> subject;
            /// <summary>
            /// Count of active subscriptions, changed only while holding the parent's
            /// dictionaryMutex.
            /// </summary>
            private int count;
            private bool disposed;

            public CountingObservable(EventAggregator parent)
            {
                this.parent = parent;
                this.subject = new Subject<T>();
            }

            public IDisposable Subscribe(IObserver<T> observer)
            {
                IDisposable innerSubscription;
                lock (this.parent.dictionaryMutex)
                {
                    // A stream kept after its last subscriber left is no longer the hub's stream
                    // for T; it hands the observer on to the current one.
                    object current;
                    if (!this.parent.observables.TryGetValue(typeof(T), out current) || current != this)
                    {
                        // GetEventStream<T> takes the same lock again, which a C# lock permits on
                        // the same thread, and returns or creates the registered stream.
                        return this.parent.GetEventStream<T>().Subscribe(observer);
                    }

                    this.count++;
                    innerSubscription = this.subject.Subscribe(observer);
                }

                // The handle disposes the inner subscription first and then decrements. For
                // example, two subscribers give a count of 2: disposing one leaves 1, and
                // disposing the other reaches 0 and tears the stream down.
                return System.Reactive.Disposables.Disposable.Create(() =>
                {
                    innerSubscription.Dispose();
                    lock (this.parent.dictionaryMutex)
                    {
                        this.count--;
                        // When the last subscriber leaves, the subject is disposed and the entry
                        // removed, so the next GetEventStream<T> or Subscribe on this stream
                        // creates a fresh stream.
                        if (this.count == 0)
                        {
                            this.subject.Dispose();
                            this.parent.observables.Remove(typeof(T));
                        }
                    }
                });
            }

            public void Publish(T payload)
            {
                // Subject.OnNext calls the observers synchronously on the publishing thread, here
                // while the hub lock is held.
                this.subject.OnNext(payload);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (this.disposed)
                {
                    return;
                }

                if (disposing)
                {
                    this.subject.Dispose();
                }

                this.disposed = true;
            }

            ~CountingObservable()
            {
                Dispose(false);
            }
        }

        /// <summary>
        /// A stream created here stays registered with a count of 0 until something subscribes to
        /// it and later unsubscribes.
        /// </summary>
        public IObservable<T> GetEventStream<T>()
        {
            lock (this.dictionaryMutex)
            {
                IObservable<T> stream;
                object uncast;
                if (this.observables.TryGetValue(typeof(T), out uncast))
                {
                    stream = (IObservable<T>)uncast;
                }
                else
                {
                    stream = new CountingObservable<T>(this);
                    this.observables.Add(typeof(T), stream);
                }

                return stream;
            }
        }

        /// <summary>
        /// Keyed by the static T, so Publish&lt;object&gt;(someString) reaches only object
        /// subscribers.
        /// </summary>
        public void Publish<T>(T payload)
        {
            lock (this.dictionaryMutex)
            {
                object uncast;
                if (this.observables.TryGetValue(typeof(T), out uncast))
                {
                    CountingObservable<T> subject = (CountingObservable<T>)uncast;
                    subject.Publish(payload);
                }
            }
        }

        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the registered streams, and through them their subjects, only on the explicit
        /// Dispose path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                foreach (IDisposable observable in this.observables.Values.Cast<IDisposable>())
                {
                    observable.Dispose();
                }
            }

            this.disposed = true;
        }

        ~EventAggregator()
        {
            Dispose(false);
        }
    }
}
