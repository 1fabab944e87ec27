/*
 * Tests the device control helpers. ConnectionManager is checked for its sequence of states and
 * for a repeated connect being a no-op. It is also checked for joining concurrent callers into one
 * attempt and for rolling back to Disconnected on failure or timeout. Also covered are
 * SlimBucket's overflow, reset and leak per period, TimerWatchdog firing once or staying quiet,
 * and SubscribingCollection merging several sequences with items added directly.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.ControlPatterns;
using Dranetra.Devices;
using Xunit;

namespace Devices.Tests
{
    public class ConnectionManagerTests
    {
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(5);

        [Fact]
        public async Task ConnectsAndDisconnectsThroughTheProcedures()
        {
            var calls = new List<string>();
            // The builder takes the semaphore plus a connect and a disconnect procedure, each with
            // a timeout of 2000. The procedures record their calls.
            var manager = new ConnectionManagerBuilder(new SemaphoreSlim(1, 1))
                .SetConnect(async token => { await Task.Yield(); calls.Add("connect"); }, 2000)
                .SetDisconnect(async token => { await Task.Yield(); calls.Add("disconnect"); }, 2000)
                .GetManager();
            var states = new List<ConnectionState>();
            // The first recorded state is Disconnected, so subscribing delivers the current state
            // straight away.
            using (manager.ConnectionStateSequence.Subscribe(states.Add))
            {
                await manager.ConnectAsync().WaitAsync(Bound);
                // Connecting while already connected neither runs the procedure again nor pushes
                // new states, as the call list and state list below show.
                await manager.ConnectAsync().WaitAsync(Bound);
                Assert.Equal(ConnectionState.Connected, manager.ConnectionState);
                await manager.DisconnectAsync().WaitAsync(Bound);
            }

            Assert.Equal(new[] { "connect", "disconnect" }, calls);
            Assert.Equal(new[]
            {
                ConnectionState.Disconnected, ConnectionState.Connecting, ConnectionState.Connected,
                ConnectionState.Disconnecting, ConnectionState.Disconnected
            }, states);
        }

        [Fact]
        public async Task JoinedCallerWaitsForTheAttemptInProgress()
        {
            // Continuations run asynchronously, so SetResult does not run the manager's completion
            // inline on the test thread.
            var procedure = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var invocations = 0;
            // No disconnect procedure is given; the counter shows how many times connecting was
            // started.
            var manager = new ConnectionManager(new SemaphoreSlim(1, 1), token => { invocations++; return procedure.Task; }, null, 2000, 2000);

            var first = manager.ConnectAsync();
            var joined = manager.ConnectAsync();
            // The second caller joins the attempt in progress and stays pending until that attempt
            // ends.
            Assert.False(joined.IsCompleted);
            procedure.SetResult(true);

            await Task.WhenAll(first, joined).WaitAsync(Bound);
            // Both callers complete, but the procedure ran only once.
            Assert.Equal(1, invocations);
            Assert.Equal(ConnectionState.Connected, manager.ConnectionState);
        }

        [Fact]
        public async Task FailedAttemptFailsJoinedCallersAndRollsBack()
        {
            var procedure = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var manager = new ConnectionManager(new SemaphoreSlim(1, 1), token => procedure.Task, null, 2000, 2000);

            var first = manager.ConnectAsync();
            var joined = manager.ConnectAsync();
            // The procedure's failure reaches both callers as an OccurrenceException whose
            // ErrorOccurrence keeps the original message.
            procedure.SetException(new InvalidOperationException("port busy"));

            var e = await Assert.ThrowsAsync<OccurrenceException>(() => first.WaitAsync(Bound));
            Assert.Equal("port busy", ((ErrorOccurrence)e.Occurrence).Message);
            await Assert.ThrowsAsync<OccurrenceException>(() => joined.WaitAsync(Bound));
            Assert.Equal(ConnectionState.Disconnected, manager.ConnectionState);
        }

        [Fact]
        public async Task ConnectTimesOutAndRollsBack()
        {
            // This procedure ends only when its token is cancelled, so the 100 timeout must end
            // it.
            var manager = new ConnectionManager(new SemaphoreSlim(1, 1), token => Task.Delay(Timeout.Infinite, token), null, 100, 100);

            // ThrowsAnyAsync accepts any derived exception type; only the message, which gives the
            // limit in milliseconds, is checked.
            var e = await Assert.ThrowsAnyAsync<Exception>(() => manager.ConnectAsync().WaitAsync(Bound));
            Assert.Equal("Connect timed out (100ms).", e.Message);
            // After the timeout the state has returned to Disconnected rather than staying at
            // Connecting.
            Assert.Equal(ConnectionState.Disconnected, manager.ConnectionState);
        }
    }

    public class SlimBucketTests
    {
        [Fact]
        public void OverflowsAfterMaxDropsAndRaisesOnce()
        {
            // Two drops are allowed, and a period of 3600000 ms means nothing leaks away during
            // the test.
            var bucket = new SlimBucket(2, 3600000, true);
            var raised = 0;
            bucket.Overflowed += (s, e) => raised++;

            Assert.False(bucket.RegisterFailure());
            Assert.False(bucket.RegisterFailure());
            // The third failure overflows. Further failures keep reporting overflow, but the event
            // is raised only once.
            Assert.True(bucket.RegisterFailure());
            Assert.True(bucket.RegisterFailure());
            Assert.Equal(1, raised);

            // Reset empties the bucket and re-arms the event, so the next overflow raises it
            // again.
            bucket.Reset();
            Assert.False(bucket.RegisterFailure());
            Assert.False(bucket.RegisterFailure());
            Assert.True(bucket.RegisterFailure());
            Assert.Equal(2, raised);
        }

        [Fact]
        public void LeaksOneDropPerPeriod()
        {
            // One drop is allowed, with a 50 ms period. After 120 ms the first drop has leaked
            // away, so the next failure fits and only the one after it overflows.
            var bucket = new SlimBucket(1, 50);
            Assert.False(bucket.RegisterFailure());
            Thread.Sleep(120);
            Assert.False(bucket.RegisterFailure());
            Assert.True(bucket.RegisterFailure());
        }
    }

    public class TimerWatchdogTests
    {
        [Fact]
        public void FiresOnceWhenNotResetInTime()
        {
            using (var watchdog = new TimerWatchdog(TimeSpan.FromMilliseconds(50)))
            using (var fired = new SemaphoreSlim(0))
            {
                watchdog.ResetPeriodExceeded += (s, e) => fired.Release();
                watchdog.SwitchOn();
                // The watchdog must fire within 2 s of being switched on without a reset.
                Assert.True(fired.Wait(2000));
                // With no resets it does not fire a second time in the following 200 ms.
                Assert.False(fired.Wait(200));
            }
        }

        [Fact]
        public void StaysQuietWhileResetOrSwitchedOff()
        {
            using (var watchdog = new TimerWatchdog(TimeSpan.FromMilliseconds(300)))
            {
                var fired = 0;
                watchdog.ResetPeriodExceeded += (s, e) => Interlocked.Increment(ref fired);
                // A reset while switched off must not start the timer: the 400 ms sleep, longer
                // than the 300 ms period, would expose a firing.
                watchdog.Reset(); // while off: must not start the timer
                Thread.Sleep(400);
                watchdog.SwitchOn();
                // Eight resets 50 ms apart cover 400 ms, more than one period, so only the resets
                // keep the watchdog from firing.
                for (var i = 0; i < 8; i++)
                {
                    Thread.Sleep(50);
                    watchdog.Reset();
                }
                watchdog.SwitchOff();
                // After SwitchOff, waiting longer than a period must bring no firing either.
                Thread.Sleep(400);
                Assert.Equal(0, fired);
            }
        }
    }

    public class SubscribingCollectionTests
    {
        [Fact]
        public void CollectsFromAllSequencesAndAdds()
        {
            var a = new Subject<int>();
            var b = new Subject<int>();
            // The collection subscribes to both subjects when it is created.
            using (var collection = new SubscribingCollection<int>(a, b))
            {
                a.OnNext(1);
                collection.Add(2);
                b.OnNext(3);
                // Items come out in arrival order, whether pushed by a subject or added directly.
                Assert.Equal(1, collection.Take());
                Assert.Equal(2, collection.Take());
                Assert.True(collection.TryTake(out var third, TimeSpan.FromSeconds(1)));
                Assert.Equal(3, third);
                // The collection is now empty, so a 50 ms TryTake returns false.
                Assert.False(collection.TryTake(out _, 50));
            }
        }
    }
}
