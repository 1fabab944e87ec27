using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.RalreRix;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.Mocking;
using Dordetec.Dranetra.Devices.RalreRix.Protocol;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Dordetec.Logging.Interfaces;

namespace Controller.Tests
{
    internal sealed class SilentLogger : ILogger
    {
        public void Verbose(string message) { }
        public void Info(string message) { }
        public void Warning(string message) { }
        public void Error(string message) { }
        public void Critical(string message) { }
    }

    /// <summary>The simulated device, counting the links that are open to it.</summary>
    internal sealed class CountingLink : IQueryingCommunicator<byte[], byte, IReply>
    {
        private readonly MockCommunicator device;

        public CountingLink(MockCommunicator device) => this.device = device;

        public int OpenLinks { get; private set; }

        public Task<T> QueryAsync<T>(byte[] data, BufferParser<byte, T> parser, CancellationToken token) where T : IReply
            => device.QueryAsync(data, parser, token);

        public Task ConnectAsync(CancellationToken token) { OpenLinks++; return device.ConnectAsync(token); }

        public Task DisconnectAsync(CancellationToken token) { OpenLinks--; return device.DisconnectAsync(token); }
    }

    /// <summary>
    /// The controller on the simulated device, joined as the Host joins them, with short periods.
    /// The waits end on a pool thread: a test that went on on the poller's thread would dispose the
    /// controller there, and the disposal waits for that poller.
    /// </summary>
    internal sealed class Rig : IDisposable
    {
        private static readonly TimeSpan waitLimit = TimeSpan.FromSeconds(10);

        public ISteelDriveController Controller { get; }

        public CountingLink Link { get; }

        public Rig(int stepsPerSecond = 20000)
        {
            var config = new SteelDriveControllerConfig
            {
                UpdatePeriod = TimeSpan.FromMilliseconds(40),
                UpdateTimeout = TimeSpan.FromSeconds(5),
                MoveTimeout = TimeSpan.FromSeconds(15),
                StopTimeout = TimeSpan.FromSeconds(5),
                ResetTimeout = TimeSpan.FromSeconds(5),
                VariableUpdateTimeout = TimeSpan.FromSeconds(5),
                VariableDecay = TimeSpan.Zero,
                AfterConnectDelay = TimeSpan.Zero,
                AfterResetDelay = TimeSpan.Zero,
                ImportTimeout = TimeSpan.FromSeconds(10),
                ExportTimeout = TimeSpan.FromSeconds(5),
            };
            var mockConfig = new MockConfig { StepsPerSecond = stepsPerSecond };
            var logger = new SilentLogger();
            Link = new CountingLink(new MockCommunicator(mockConfig, logger));
            Controller = new SteelDriveController(config, Link, logger);
        }

        public static async Task<Rig> ConnectedAsync(int stepsPerSecond = 20000)
        {
            var rig = new Rig(stepsPerSecond);
            await rig.Controller.ConnectAsync();
            return rig;
        }

        /// <summary>The current value of a sequence that replays it.</summary>
        public static Task<T> Current<T>(IObservable<T> sequence) =>
            sequence.FirstAsync().Timeout(waitLimit).ObserveOn(TaskPoolScheduler.Default).ToTask();

        public static Task<T> Next<T>(IObservable<T> sequence, Func<T, bool> predicate) =>
            sequence.Where(predicate).FirstAsync().Timeout(waitLimit).ObserveOn(TaskPoolScheduler.Default).ToTask();

        /// <summary>
        /// Waits until two whole polls have run after the call (a state is pushed before the
        /// variables of its poll are read).
        /// </summary>
        public Task PollsAsync() => Controller.Heartbeats.Skip(3).FirstAsync().Timeout(waitLimit).ObserveOn(TaskPoolScheduler.Default).ToTask();

        public void Dispose() => Controller.Dispose();
    }
}
