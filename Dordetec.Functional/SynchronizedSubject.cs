using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Dordetec.Functional
{
    /// <summary>
    /// Makes the wrapped Subject thread-safe. Do not emit values using synchronous methods after this point.
    /// 
    /// 1. <see cref="Synchronize(IScheduler)"/>
    /// 2. <see cref="SynchronizedSubject{T}"/>
    /// 3. <see cref="Synchronize(SubjectBase{TSource})" />
    /// </summary>
    /// <typeparam name="T">The type of elements handled by the subject</typeparam>
    public class SynchronizedSubject<T> : ISubject<T>, IDisposable
    {
        /// <summary>
        /// innerSubject is kept only for Dispose. All notifications and subscriptions go through
        /// synchronizedSubject.
        /// </summary>
        readonly SubjectBase<T> innerSubject;
        readonly ISubject<T> synchronizedSubject;


        public SynchronizedSubject(SubjectBase<T> innerSubject)
        {
            this.innerSubject = innerSubject;
            // Subject.Synchronize serializes OnNext, OnError and OnCompleted, so concurrent
            // callers never interleave notifications. The scheduler overload also delivers to
            // observers on that scheduler.
            this.synchronizedSubject = Subject.Synchronize(innerSubject);
        }

        public SynchronizedSubject(SubjectBase<T> innerSubject, IScheduler scheduler)
        {
            this.innerSubject = innerSubject;
            this.synchronizedSubject = Subject.Synchronize(innerSubject, scheduler);
        }

        public void Dispose()
        {
            // Disposes the inner subject; the synchronized wrapper holds nothing of its own to
            // dispose.
            this.innerSubject.Dispose();
        }

        public void OnCompleted()
        {
            this.synchronizedSubject.OnCompleted();
        }

        public void OnError(Exception error)
        {
            this.synchronizedSubject.OnError(error);
        }

        public void OnNext(T value)
        {
            this.synchronizedSubject.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            // Subscribing through the wrapper makes the scheduler, when given, apply to this
            // observer too.
            return this.synchronizedSubject.Subscribe(observer);
        }
    }
}
