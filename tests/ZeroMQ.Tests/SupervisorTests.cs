/*
 * End-to-end tests of the built Supervisor and Host processes with the ZeroMQ client, each on its
 * own ProcessRun base port, plus one test that publishes samples itself on ports 23150 and 23151.
 * Waits on sample streams are created with ProcessRun.WaitFor before the action that should cause
 * them and awaited afterwards. WaitUntil retries a probe every 250 ms until it gives a non-null
 * result or its deadline passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.ControlPatterns;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Client;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data;
using Dordetec.Logging;
using Dranetra.Data;
using Dranetra.Devices;
using NetMQ;
using NetMQ.Sockets;
using Xunit;

namespace ZeroMQ.Tests
{
    /// <summary>
    /// End to end through the built Supervisor and Host processes and the ZeroMQ client.
    /// </summary>
    public class SupervisorTests
    {
        [Fact]
        public async Task Client_drives_simulated_device_through_supervisor_and_host_lifecycle()
        {
            using (var run = new ProcessRun(23100))
            {
                var (mq, client) = run.Client("HOST_virtual1");
                // All three waits are subscribed before ConnectAsync, so samples sent during the
                // connect count.
                var position = ProcessRun.WaitFor(client.PositionSubject, p => p.Microns > 0);
                var connected = ProcessRun.WaitFor(client.ConnectionStateSequence, s => s == ConnectionState.Connected);
                var name = ProcessRun.WaitFor(client.Name.ValueSequence, n => n == "Mock");

                // Register: the Supervisor starts the Host, which reports HostCreated, then samples flow.
                await client.ConnectAsync();
                // Exactly one Host of this run's copy must be running after the connect.
                var host = Assert.Single(ProcessRun.Hosts());
                await position;
                await connected;
                await name;

                // Moves by steps and by length reach their targets.
                await client.MoveToAsync(5200);
                await ProcessRun.WaitFor(client.MotorStepsSubject, s => s == 5200, 5);
                await client.MoveToAsync(Length.FromMicrons(10800));
                await ProcessRun.WaitFor(client.PositionSubject, p => Math.Abs(p.Microns - 10800) < 0.001, 5);

                // A command the device refuses answers with the host's error.
                var refused = await Assert.ThrowsAnyAsync<Exception>(() => client.MoveToAsync(-1));
                // A refused move is expected to fail with a message starting "Client error:".
                Assert.StartsWith("Client error:", refused.Message);

                // Stop answers, and the move it stopped answers Overridden.
                var longMove = client.MoveToAsync(14000);
                await ProcessRun.WaitFor(client.MovingSubject, m => m, 5);
                await client.StopAsync();
                var overridden = await Assert.ThrowsAsync<OccurrenceException>(() => longMove);
                Assert.IsAssignableFrom<IOverriddenOccurrence>(overridden.Occurrence);

                // Setters: a string and a struct value reach the device and come back as samples.
                await client.Name.SetAsync("Renamed");
                // A setter counts as applied only when the new value comes back on the sample
                // sequence.
                await ProcessRun.WaitFor(client.Name.ValueSequence, n => n == "Renamed", 10);
                await client.PidTarget.SetAsync(Temperature.FromCelsiusDegrees(12.5));
                await ProcessRun.WaitFor(client.PidTarget.ValueSequence, t => Math.Abs(t.CelsiusDegrees - 12.5) < 0.001, 10);

                // Export returns the device's settings; import takes them back.
                var settings = await client.ExportSettingsAsync();
                Assert.Equal("Renamed", settings["NAME"]);
                // Imports exactly the dictionary just exported.
                await client.ImportSettingsAsync(settings);

                // A second client shares the running host.
                var (mq2, client2) = run.Client("HOST_virtual1");
                // Any sample at all on the second client's raw stream shows its subscription is
                // working.
                var sample2 = ProcessRun.WaitFor(mq2.DataSamples, s => true);
                await client2.ConnectAsync();
                await sample2;
                // Comparing process ids proves no second Host was started for the second client.
                Assert.Equal(host.Id, Assert.Single(ProcessRun.Hosts()).Id);

                // A host killed from outside is restarted and serves the clients again.
                host.Kill();
                // FirstOrDefault gives null until a Host with a new id appears, and WaitUntil
                // keeps polling while the result is null, for up to 30 s.
                var restarted = await WaitUntil(() => ProcessRun.Hosts().FirstOrDefault(h => h.Id != host.Id), 30);
                // Skip(1) leaves out the first element the sequence gives, so only a later
                // Connected ends the wait.
                await ProcessRun.WaitFor(client.ConnectionStateSequence.Skip(1), s => s == ConnectionState.Connected, 20);
                // Retries the move until it succeeds; exceptions before the 15 s deadline are
                // swallowed, and returning true gives WaitUntil the non-null result it needs.
                await WaitUntil(async () => { await client.MoveToAsync(5100); return true; }, 15);

                // The last client's unregister stops the host; with no host the Supervisor ends.
                await client2.DisconnectAsync();
                // One client leaving must not stop the Host while another is still registered.
                Assert.False(restarted.HasExited);
                await client.DisconnectAsync();
                ProcessRun.AssertExits(restarted, 20);
                ProcessRun.AssertExits(run.Supervisor, 20);
                Assert.Equal(0, run.Supervisor.ExitCode);
            }
        }

        [Fact]
        public async Task Client_goes_on_reading_samples_after_a_movement_log_it_cannot_read()
        {
            // No Supervisor: the test publishes on the clients' subscription port itself.
            var config = new InterProcessConfig { RpcPort = 23150, ClientSideSubscriptionPort = 23151, BootUpServer = false };
            // The '@' prefix makes the publisher bind the port, so the client connects to it as it
            // would to the Supervisor.
            using (var publisher = new PublisherSocket($"@tcp://127.0.0.1:{config.ClientSideSubscriptionPort}"))
            using (var mq = new ZeroMQObject("HOST_virtual5", new Logger("TestClient"), config))
            {
                var client = new ZeroMQFocuserClient(mq, new SteelDriveControllerConfig(), config, new Logger("TestClient"));
                var steps = ProcessRun.WaitFor(client.MotorStepsSubject, s => s == 77, 10);
                var serializer = new JsonSerializer();
                // "not a row" cannot be read as a movement log row, so this sample cannot be read.
                var badLog = serializer.Serialize(new DataSample(SampleName.MovementLogs, new MovementLogDto(DateTimeOffset.UnixEpoch, new[] { "not a row" })));
                var position = serializer.Serialize(new DataSample(SampleName.MotorSteps, 77));

                // Until the subscription is up, samples are lost: publish both until the steps arrive.
                while (!steps.IsCompleted)
                {
                    // Two frames: the topic, built from the client's host id and the sample name,
                    // then the serialized sample.
                    publisher.SendMoreFrame("HOST_virtual5/MovementLogs").SendFrame(badLog);
                    publisher.SendMoreFrame("HOST_virtual5/MotorSteps").SendFrame(position);
                    await Task.WhenAny(steps, Task.Delay(100));
                }

                // Steps read after the bad logs show that the subscription kept running past the
                // failed read.
                Assert.Equal(77, await steps);
            }
        }

        [Fact]
        public void Supervisor_with_no_host_ends_itself()
        {
            // A termination delay of 1 s and no registering client: the Supervisor must exit on
            // its own within 15 s with code 0.
            using (var run = new ProcessRun(23110, new Dictionary<string, string> { ["supervisorTerminationDelay"] = "00:00:01" }))
            {
                ProcessRun.AssertExits(run.Supervisor, 15);
                Assert.Equal(0, run.Supervisor.ExitCode);
            }
        }

        [Fact]
        public async Task Supervisor_stopped_by_SIGTERM_kills_its_host()
        {
            using (var run = new ProcessRun(23140))
            {
                var (_, client) = run.Client("HOST_virtual3");
                await client.ConnectAsync();
                var host = Assert.Single(ProcessRun.Hosts());

                // Sends SIGTERM through the kill command; the kill process itself must finish
                // within 5 s.
                using (var kill = Process.Start("kill", new[] { "-TERM", run.Supervisor.Id.ToString() }))
                    ProcessRun.AssertExits(kill, 5);

                ProcessRun.AssertExits(run.Supervisor, 15);
                Assert.Equal(0, run.Supervisor.ExitCode);
                // The Host must be gone within 5 s after the Supervisor exits.
                ProcessRun.AssertExits(host, 5);
            }
        }

        [Fact]
        public async Task Register_fails_when_the_host_never_reports_created()
        {
            // A "host" that exits at once: the connect timeout must fail the waiting Register.
            var fakeHost = Path.Combine(Path.GetTempPath(), "zeromq-tests-fake-host");
            // The script exits 0 at once and so never reports HostCreated.
            File.WriteAllText(fakeHost, "#!/bin/sh\nexit 0\n");
            // Owner read, write and execute, so the Supervisor can run the script.
            File.SetUnixFileMode(fakeHost, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // The Supervisor's register timeout of 2 s is far below the client's 20 s, so a
            // failure in under 10 s must come from the Supervisor.
            var settings = new Dictionary<string, string> { ["registerTimeout"] = "00:00:02", ["hostExecutable"] = fakeHost };
            using (var run = new ProcessRun(23120, settings))
            {
                var (_, client) = run.Client("HOST_virtual2", TimeSpan.FromSeconds(20));
                var watch = Stopwatch.StartNew();
                var e = await Assert.ThrowsAnyAsync<Exception>(() => client.ConnectAsync());
                Assert.Contains("Connect timed out", e.Message);
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), watch.Elapsed.ToString());

                // The timed-out host is gone, so with no host left the Supervisor ends by itself.
                ProcessRun.AssertExits(run.Supervisor, 15);
                Assert.Equal(0, run.Supervisor.ExitCode);
            }

            File.Delete(fakeHost);
        }

        [Fact]
        public async Task Host_on_a_pty_drives_the_device_stand_in()
        {
            // A fresh temporary directory holds the two pty links.
            var dir = Directory.CreateTempSubdirectory("zeromq-tests-pty").FullName;
            var deviceEnd = Path.Combine(dir, "device");
            var hostEnd = Path.Combine(dir, "host");
            using (var run = new ProcessRun(23130))
            {
                // socat joins two pseudo-terminals and links them as "device" and "host" in the
                // directory.
                run.Start("socat", dir, $"pty,raw,echo=0,link={deviceEnd}", $"pty,raw,echo=0,link={hostEnd}");
                // The probe returns null until both links exist, since WaitUntil treats null as
                // not reached yet.
                await WaitUntil(() => File.Exists(deviceEnd) && File.Exists(hostEnd) ? (bool?)true : null, 5);
                run.Start(Path.Combine(ProcessRun.DeviceDir, "FocuserDevice"), dir, deviceEnd);

                // The host id holds '/': its samples must still count as heartbeats and reach the client.
                var (_, client) = run.Client("HOST_" + hostEnd);
                var name = ProcessRun.WaitFor(client.Name.ValueSequence, n => n == "Mock", 30);
                await client.ConnectAsync();
                await name;
                await client.MoveToAsync(5300);
                await ProcessRun.WaitFor(client.MotorStepsSubject, s => s == 5300, 10);
            }

            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Wraps a synchronous probe in a completed task so one loop serves both overloads.
        /// </summary>
        private static async Task<T> WaitUntil<T>(Func<T> probe, int seconds)
            => await WaitUntil(() => Task.FromResult(probe()), seconds);

        /// <summary>
        /// An exception is swallowed only while the deadline lies ahead; after that it reaches the
        /// caller, and a null result past the deadline throws TimeoutException. With 15 s and a 250
        /// ms pause, that allows roughly 60 tries, fewer if the probe itself is slow.
        /// </summary>
        private static async Task<T> WaitUntil<T>(Func<Task<T>> probe, int seconds)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                try
                {
                    var result = await probe();
                    if (result != null) return result;
                }
                catch (Exception) when (DateTime.UtcNow < deadline)
                {
                }

                if (DateTime.UtcNow >= deadline) throw new TimeoutException($"not reached in {seconds} s");
                await Task.Delay(250);
            }
        }
    }
}
