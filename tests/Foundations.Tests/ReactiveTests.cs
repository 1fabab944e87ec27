/*
 * Tests the windowed Distinct and DebounceSimilar operators on a virtual-time TestScheduler, and
 * the event aggregator's streams for each type. Times are given in ticks. Each scheduler run
 * subscribes at 0 and disposes at 100 virtual seconds, so every scheduled item is seen.
 */
using System;
using System.Linq;
using Dordetec.Abot.EventAggregator;
using Dordetec.Functional;
using Microsoft.Reactive.Testing;
using Xunit;

namespace Foundations.Tests
{
    public class ReactiveTests
    {
        /// <summary>
        /// TestScheduler's clock counts ticks, so seconds are converted before notifications are
        /// built.
        /// </summary>
        static long Seconds(double s) => TimeSpan.FromSeconds(s).Ticks;

        [Fact]
        public void DistinctEmitsRepeatsSeenWithinTheWindow()
        {
            var scheduler = new TestScheduler();
            var source = scheduler.CreateHotObservable(
                ReactiveTest.OnNext(Seconds(1), 1),
                ReactiveTest.OnNext(Seconds(2), 1),
                ReactiveTest.OnNext(Seconds(3), 2),
                ReactiveTest.OnNext(Seconds(6), 1),
                ReactiveTest.OnNext(Seconds(7), 2));

            // Creation and subscription both happen at tick 0, so the hot source's first item at 1
            // s is not missed.
            var observer = scheduler.Start(
                () => source.Distinct(TimeSpan.FromSeconds(2), scheduler: scheduler),
                0, 0, Seconds(100));

            // Only the 1 at 2 s follows an equal item within 2 s; the rest are first or stale.
            Assert.Equal(new[] { 1 }, observer.Messages.Select(m => m.Value.Value));
        }

        [Fact]
        public void DebounceSimilarKeepsTheFirstOfSimilarReadings()
        {
            var scheduler = new TestScheduler();
            var source = scheduler.CreateHotObservable(
                ReactiveTest.OnNext(Seconds(1), 10.0),
                ReactiveTest.OnNext(Seconds(1.5), 10.3),
                ReactiveTest.OnNext(Seconds(2.2), 10.4),
                ReactiveTest.OnNext(Seconds(2.3), 11.0));

            var observer = scheduler.Start(
                () => source.DebounceSimilar(TimeSpan.FromSeconds(1), 0.5, scheduler),
                0, 0, Seconds(100));

            // Traced against the last emitted reading. 10.3 comes 0.5 s after 10.0 and differs by
            // 0.3, so it is dropped. 10.4 comes 1.2 s after 10.0, outside the 1 s window, so it
            // passes. 11.0 differs from 10.4 by 0.6, which is above 0.5, so it passes though only
            // 0.1 s later.
            Assert.Equal(new[] { 10.0, 10.4, 11.0 }, observer.Messages.Select(m => m.Value.Value));
        }

        [Fact]
        public void EventAggregatorDeliversByExactType()
        {
            using (var aggregator = new EventAggregator())
            {
                var strings = new System.Collections.Generic.List<string>();
                var subscription = aggregator.GetEventStream<string>().Subscribe(strings.Add);

                aggregator.Publish("one");
                // Published as object, so the string subscriber must not receive it: delivery goes
                // by the type argument, not the runtime type.
                aggregator.Publish<object>("as object");
                aggregator.Publish(2);
                subscription.Dispose();
                // Published after the only subscription was disposed, so it reaches no one.
                aggregator.Publish("after");

                Assert.Equal(new[] { "one" }, strings);

                // After the last subscriber left, a new stream works again.
                var again = new System.Collections.Generic.List<string>();
                var kept = aggregator.GetEventStream<string>();
                using (kept.Subscribe(again.Add))
                    aggregator.Publish("two");
                Assert.Equal(new[] { "two" }, again);

                // So does a stream kept from before, subscribed again.
                using (kept.Subscribe(again.Add))
                    aggregator.Publish("three");
                Assert.Equal(new[] { "two", "three" }, again);
            }
        }
    }
}
