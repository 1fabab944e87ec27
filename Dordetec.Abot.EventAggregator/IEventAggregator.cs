/*
 * Contract for a publish/subscribe hub with one observable stream per type.
 */
using System;

namespace Dordetec.Abot.EventAggregator
{
    public interface IEventAggregator
    {
        IObservable<T> GetEventStream<T>();
        void Publish<T>(T payload);
    }
}
