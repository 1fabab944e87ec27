/*
 * Exercises the transport layer with real endpoints. The stream communicator and socket provider
 * run against a loopback TCP server that reads lines. The Host's stream communicator is tested
 * against a server that only echoes the request. The throttler's disposal is checked against a
 * communicator that never replies. The serial communicator and serial port stream provider run
 * over a pseudo-terminal pair, whose far end plays the device. Every wait is bounded, so a hang
 * fails a test instead of blocking the run.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.ControllerHost;
using Dordetec.Dranetra.Devices.SerialCommunication;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Xunit;
using HostStreamCommunicator = Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.ControllerHost.StreamCommunicator;
using StreamCommunicator = Dordetec.Dranetra.Devices.SerialCommunication.StreamCommunicator;

namespace Devices.Tests
{
    public class StreamCommunicatorTests
    {
        /// <summary>
        /// Upper bound on each awaited step; passing it fails the test with a timeout.
        /// </summary>
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(5);

        /// <summary>Accepts one client on 127.0.0.1 and answers each line with "OK line", or closes after the first line.</summary>
        private static (int port, Task served) Serve(bool answer)
        {
            // Port 0 lets the system choose a free port; it is read from the endpoint once
            // listening has started.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Accepts exactly one client. With answer false it returns on the first line, which
            // closes that client without replying.
            var served = Task.Run(async () =>
            {
                try
                {
                    using (var client = await listener.AcceptTcpClientAsync())
                    using (var stream = client.GetStream())
                    {
                        // A client that stops sending makes the read throw after 5000 ms, ending
                        // the server task instead of leaving it hanging.
                        stream.ReadTimeout = 5000;
                        string line;
                        // The loop ends when ReadLine returns an empty string, which the tests
                        // expect once the client closes its side.
                        while ((line = PtyPair.ReadLine(stream)).Length > 0)
                        {
                            if (!answer) return;
                            var reply = Encoding.ASCII.GetBytes("OK " + line + "\n");
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                finally
                {
                    // Stopping in finally frees the port whether the session ended normally or
                    // failed.
                    listener.Stop();
                }
            });
            return (port, served);
        }

        [Fact]
        public async Task QueriesOverATcpStream()
        {
            var (port, served) = Serve(answer: true);
            var logger = new RecordingLogger();
            // The recording logger keeps the communicator's log lines for the assertion below.
            var communicator = new StreamCommunicator(new SocketStreamProvider(new IPEndPoint(IPAddress.Loopback, port)), new CircularBuffer<byte>(), 64, logger);

            await communicator.ConnectAsync(CancellationToken.None).WaitAsync(Bound);
            // Two queries run one after the other on the same connection. The line parser returns
            // each reply without its newline.
            Assert.Equal("OK PING", await communicator.QueryAsync(Encoding.ASCII.GetBytes("PING\n"), LineSession.Parser, CancellationToken.None).WaitAsync(Bound));
            Assert.Equal("OK GET", await communicator.QueryAsync(Encoding.ASCII.GetBytes("GET\n"), LineSession.Parser, CancellationToken.None).WaitAsync(Bound));
            await communicator.DisconnectAsync(CancellationToken.None).WaitAsync(Bound);

            // The server task ends only after the client closed its side, so this also confirms
            // that disconnecting closed the socket.
            await served.WaitAsync(Bound); // the server saw the stream end
            // The verbose log marks lines with "V" and writes the newline byte escaped as \0A.
            Assert.Contains("V Sending: PING\\0A", logger.Lines);
        }

        [Fact]
        public async Task FailsWhenTheStreamEndsWithoutReply()
        {
            var (port, served) = Serve(answer: false);
            var communicator = new StreamCommunicator(new SocketStreamProvider(new IPEndPoint(IPAddress.Loopback, port)), new CircularBuffer<byte>(), 64, new RecordingLogger());

            // Querying before ConnectAsync is refused with InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => communicator.QueryAsync(new byte[] { 1 }, LineSession.Parser, CancellationToken.None));
            await communicator.ConnectAsync(CancellationToken.None).WaitAsync(Bound);
            // The server closes after reading PING without replying, so the read hits the end of
            // the stream. ThrowsAsync requires exactly the base Exception type.
            var e = await Assert.ThrowsAsync<Exception>(() => communicator.QueryAsync(Encoding.ASCII.GetBytes("PING\n"), LineSession.Parser, CancellationToken.None).WaitAsync(Bound));
            Assert.Equal("Reached the end of the stream", e.Message);
            // the failed query left the communicator free to disconnect
            await communicator.DisconnectAsync(CancellationToken.None).WaitAsync(Bound);
            await served.WaitAsync(Bound);
        }

        [Fact]
        public async Task HostCommunicatorFailsWhenTheStreamEndsAfterTheEcho()
        {
            // This server sends back the request line without its CR and newline, as an echo, then
            // closes without any reply.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var served = Task.Run(async () =>
            {
                using (var client = await listener.AcceptTcpClientAsync())
                using (var stream = client.GetStream())
                {
                    // The echo of the request, then the end of the stream.
                    var echo = Encoding.ASCII.GetBytes(PtyPair.ReadLine(stream).TrimEnd('\r'));
                    stream.Write(echo, 0, echo.Length);
                }
                listener.Stop();
            });
            var provider = new SocketStreamProvider((IPEndPoint)listener.LocalEndpoint);
            // A single try, so the end of the stream fails the query at once instead of being
            // retried.
            var communicator = new HostStreamCommunicator(provider, new CircularBuffer<byte>(), 64, new RecordingLogger(), new RetrierConfig { MaxTries = 1, Timeout = Bound });

            await communicator.ConnectAsync(CancellationToken.None).WaitAsync(Bound);
            // Task.Run keeps the synchronous reads inside QueryAsync off the test thread, so
            // WaitAsync can still bound them.
            var query = Task.Run(() => communicator.QueryAsync(Encoding.ASCII.GetBytes("PING\r\n"), LineSession.Parser, CancellationToken.None));
            // Reading the echo is not enough: the query still fails when no reply follows it.
            var e = await Assert.ThrowsAsync<Exception>(() => query.WaitAsync(Bound));
            Assert.Equal("Reached the end of the stream", e.Message);
            await served.WaitAsync(Bound);
        }

        [Fact]
        public async Task SocketProviderHandsOutOneStreamAtATime()
        {
            // The provider gives out one connection at a time, and only takes back the stream it
            // gave out.
            var (port, served) = Serve(answer: true);
            var provider = new SocketStreamProvider(new IPEndPoint(IPAddress.Loopback, port));
            var stream = await provider.AcquireAsync(CancellationToken.None).WaitAsync(Bound);

            // A second acquire while a stream is out fails, and releasing a stream the provider
            // never handed out fails with ArgumentException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => provider.AcquireAsync(CancellationToken.None));
            await Assert.ThrowsAsync<ArgumentException>(() => provider.ReleaseAsync(new MemoryStream(), CancellationToken.None));
            // Releasing closes the socket, which ends the server loop so that served completes.
            await provider.ReleaseAsync(stream, CancellationToken.None);
            await served.WaitAsync(Bound);
        }
    }

    public class ThrottlerTests
    {
        /// <summary>Takes every request and never answers it.</summary>
        private sealed class SilentCommunicator : ICommunicator<byte[], string>
        {
            /// <summary>
            /// Completed by the first write, so the test knows that request has reached the
            /// communicator.
            /// </summary>
            public readonly TaskCompletionSource<bool> Reached = new TaskCompletionSource<bool>();
            public void Connect() { }
            public void Disconnect() { }
            public Task<string> WriteAwaitReplyAsync(byte[] data, IParser<string> parser)
            {
                Reached.TrySetResult(true);
                // The returned task never completes, so the first request holds the communicator
                // indefinitely.
                return new TaskCompletionSource<string>().Task;
            }

            public int RequiredCooldown => 10;
            public void ResetErrors() { }
            public void Dispose() { }
        }

        [Fact]
        public async Task DisposeReleasesTheRequestsWaitingForTheirTurn()
        {
            var communicator = new SilentCommunicator();
            var throttler = new Throttler<byte[], string>(communicator, 4, new RecordingLogger(), d => "request", r => r);
            // This request occupies the communicator, which never answers it.
            var first = throttler.WriteAwaitReplyAsync(new byte[0], new LineParser());
            await communicator.Reached.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // This second request has to wait behind the first.
            var queued = throttler.WriteAwaitReplyAsync(new byte[0], new LineParser());

            throttler.Dispose();

            // Disposal must fail the waiting request with ObjectDisposedException rather than
            // leave it pending.
            await Assert.ThrowsAsync<ObjectDisposedException>(() => queued.WaitAsync(TimeSpan.FromSeconds(5)));
        }
    }

    public class SerialTests
    {
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The short read timeout is what makes the silent read in the provider test end with a
        /// TimeoutException.
        /// </summary>
        private static SerialPortConfig PortConfig(string name) => new SerialPortConfig { Name = name, BaudRate = 115200, ReadTimeout = 100 };

        [Fact]
        public async Task SerialCommunicatorQueriesOverAPty()
        {
            // The near end is opened by the code under test, and the far end by the test acting as
            // the device.
            using (var pty = new PtyPair())
            using (var far = pty.OpenFar())
            {
                // Reads one request line on the far end and answers it with "OK " followed by the
                // line.
                var answering = Task.Run(() =>
                {
                    var line = PtyPair.ReadLine(far);
                    var reply = Encoding.ASCII.GetBytes("OK " + line + "\n");
                    far.Write(reply, 0, reply.Length);
                });
                var config = new SerialCommunicatorConfig { QueryTimeout = 1000, BucketMaxDrops = 1 };
                var logger = new RecordingLogger();
                using (var communicator = new SerialCommunicator<string>(new ConfiguredSerialPort(PortConfig(pty.Near)), config, logger))
                {
                    communicator.Connect();
                    var reply = await communicator.WriteAwaitReplyAsync(Encoding.ASCII.GetBytes("PING\n"), new LineParser()).WaitAsync(Bound);
                    Assert.Equal("OK PING", reply);
                    await answering.WaitAsync(Bound);
                    // The serial log line names the port the data was sent on.
                    Assert.Contains($"V {pty.Near} sent: PING\\0A", logger.Lines);
                }
            }
        }

        [Fact]
        public async Task SerialCommunicatorGivesUpWhenTheBucketOverflows()
        {
            using (var pty = new PtyPair())
            {
                // No far end is opened, so nothing answers and each try times out after 50.
                var config = new SerialCommunicatorConfig { QueryTimeout = 50, BucketMaxDrops = 1 };
                var logger = new RecordingLogger();
                using (var communicator = new SerialCommunicator<string>(new ConfiguredSerialPort(PortConfig(pty.Near)), config, logger))
                {
                    communicator.Connect();
                    var e = await Assert.ThrowsAsync<Exception>(() => communicator.WriteAwaitReplyAsync(Encoding.ASCII.GetBytes("PING\n"), new LineParser()).WaitAsync(Bound));
                    Assert.Equal("No reply received.", e.Message);
                    // The test expects exactly two error lines before the query gives up with "No
                    // reply received.", matching one allowed drop in the bucket.
                    Assert.Equal(2, logger.Lines.Count(l => l.StartsWith("E ")));
                }
            }
        }

        [Fact]
        public async Task SerialPortStreamProviderOpensReadsWithTimeoutAndCloses()
        {
            using (var pty = new PtyPair())
            using (var far = pty.OpenFar())
            {
                var provider = new SerialPortStreamProvider(new RecordingLogger(), PortConfig(pty.Near));
                var stream = await provider.AcquireAsync(CancellationToken.None);

                // Bytes written to the provider's stream come out at the far end of the pair.
                stream.Write(Encoding.ASCII.GetBytes("ping\n"), 0, 5);
                Assert.Equal("ping", await Task.Run(() => PtyPair.ReadLine(far)).WaitAsync(Bound));
                far.Write(Encoding.ASCII.GetBytes("pong"), 0, 4);
                var buffer = new byte[16];
                var read = 0;
                while (read < 4) read += stream.Read(buffer, read, buffer.Length - read);
                Assert.Equal("pong", Encoding.ASCII.GetString(buffer, 0, 4));
                // The Host's StreamCommunicator reads synchronously: a silent line must time out
                var silent = Task.Run(() => stream.Read(buffer, 0, buffer.Length));
                // The silent read must finish within the bound rather than block, and the next
                // line checks that it finished by throwing TimeoutException.
                Assert.Same(silent, await Task.WhenAny(silent, Task.Delay(Bound)));
                await Assert.ThrowsAsync<TimeoutException>(() => silent);

                // Like the socket provider, this one hands out one stream at a time and rejects a
                // stream it did not hand out.
                await Assert.ThrowsAsync<InvalidOperationException>(() => provider.AcquireAsync(CancellationToken.None));
                await Assert.ThrowsAsync<ArgumentException>(() => provider.ReleaseAsync(new MemoryStream(), CancellationToken.None));
                await provider.ReleaseAsync(stream, CancellationToken.None);
                // Releasing the stream closes it.
                Assert.False(stream.CanRead);

                // The Host disposes the stream instead of releasing it; the port can be opened again
                var again = await provider.AcquireAsync(CancellationToken.None);
                // Disposing the stream without releasing it still frees the provider, so the third
                // acquire succeeds.
                again.Dispose();
                var third = await provider.AcquireAsync(CancellationToken.None);
                await provider.ReleaseAsync(third, CancellationToken.None);
            }
        }
    }
}
