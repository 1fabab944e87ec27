/*
 * Drops values that come soon after, and are similar to, the value last passed on, so that only
 * values starting a new run get through. Each item is timestamped. Scan keeps the current run's
 * first item while new items are similar and fall within span of it. DistinctUntilChanged then
 * hides the repeated accumulator.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace Dordetec.Functional
{
    public static class ThrottlingExtensions
    {
        public static IObservable<T> DebounceSimilar<T>(this IObservable<T> source, TimeSpan span, Func<T, T, bool> similarityRelation, IScheduler timestampingScheduler = null)
        {
            return
                (timestampingScheduler != null ? source.Timestamp(timestampingScheduler) : source.Timestamp())
                .Scan(Option<Timestamped<T>>.None, (acc, item) =>
                    {
                        // The kept item stays, or the new item replaces it. Example with span 1s
                        // and maxDifference 0.5: 1.0 at 0s, then 1.2 at 0.5s keeps 1.0, then 3.0
                        // at 0.8s replaces it.
                        var validAccumulator = acc.Map(prev => Compare(prev, item) ? prev : item);
                        return validAccumulator || Option.Some(item);
                    }, false)
                .Choose()
                .DistinctUntilChanged()
                .Select(t => t.Value);

            // Elapsed time is measured from the kept item, not from the latest one.
            bool Compare(Timestamped<T> prev, Timestamped<T> curr) =>
                curr.Timestamp - prev.Timestamp <= span && similarityRelation(prev.Value, curr.Value);
        }

        public static IObservable<double> DebounceSimilar(this IObservable<double> source, TimeSpan span, double maxDifference, IScheduler timestampingScheduler = null)
        {
            // Zero debounces only exactly equal values.
            Assert.GreaterOrEqual(maxDifference, 0.0, nameof(maxDifference));
            return source.DebounceSimilar(span, (x, y) => Math.Abs(x - y) <= maxDifference, timestampingScheduler);
        }
    }
}
