/*
 * Starts the built Supervisor after writing the test's ports and timeouts into the
 * interProcessConfig section of both the Supervisor's and the Host's config files, and builds
 * ZeroMQ clients for the same ports. Ports run consecutively from basePort: RPC, then client-side
 * subscription, then controller-side subscription. Every process started and every client's
 * ZeroMQObject is recorded, so Dispose can release the clients, kill the processes in reverse
 * start order, and then kill any Host of this run's copy still alive. Static helpers wait on
 * observables with a timeout and assert that a process exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Xml.Linq;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Client;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data;
using Dordetec.Logging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZeroMQ.Tests
{
    /// <summary>
    /// Runs the built Supervisor (copied to supervisor/ by the build, with the Host in
    /// supervisor/host/) on 127.0.0.1 with test ports and short timeouts, and kills whatever it
    /// left when disposed.
    /// </summary>
    public sealed class ProcessRun : IDisposable
    {
        public const string HostProcessName = "Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.ControllerHost";
        public static readonly string SupervisorDir = Path.Combine(AppContext.BaseDirectory, "supervisor");
        public static readonly string DeviceDir = Path.Combine(AppContext.BaseDirectory, "device");
        private static readonly string supervisorConfig =
            Path.Combine(SupervisorDir, "Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Supervisor.dll.config");
        private static readonly string hostConfig =
            Path.Combine(SupervisorDir, "host", HostProcessName + ".dll.config");
        /// <summary>
        /// Compared with each process's MainModule.FileName in Hosts, so only Hosts started from
        /// this output directory count.
        /// </summary>
        private static readonly string hostPath = Path.Combine(SupervisorDir, "host", HostProcessName);

        /// <summary>
        /// Kept in start order; Dispose walks it backwards, so the Supervisor, started first, is
        /// killed last.
        /// </summary>
        private readonly List<Process> processes = new List<Process>();
        private readonly List<IDisposable> disposables = new List<IDisposable>();
        private readonly int basePort;

        public ProcessRun(int basePort, Dictionary<string, string> supervisorSettings = null)
        {
            this.basePort = basePort;
            // For basePort 23100: RPC 23100, client-side 23101, controller-side 23102; timeouts
            // are written as hh:mm:ss strings.
            var settings = new Dictionary<string, string>
            {
                ["rpcPort"] = basePort.ToString(),
                ["clientSideSubscriptionPort"] = (basePort + 1).ToString(),
                ["controllerSideSubscriptionPort"] = (basePort + 2).ToString(),
                ["registerTimeout"] = "00:00:20",
                ["unregisterTimeout"] = "00:00:05",
                ["chHeartbeatPeriod"] = "00:00:06",
                ["supervisorTerminationDelay"] = "00:00:04",
                ["hostExecutable"] = "host/" + HostProcessName,
            };
            // Caller settings replace defaults with the same key, for example a registerTimeout of
            // "00:00:02".
            foreach (var kv in supervisorSettings ?? new Dictionary<string, string>()) settings[kv.Key] = kv.Value;
            // Both files are written before the Supervisor starts, so any Host it launches reads
            // the same ports and timeouts.
            SetInterProcessConfig(supervisorConfig, settings);
            SetInterProcessConfig(hostConfig, settings);
            Supervisor = Start(Path.Combine(SupervisorDir, "Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Supervisor"), SupervisorDir);
        }

        public Process Supervisor { get; }

        /// <summary>
        /// Output and error are redirected and read asynchronously by handlers that discard each
        /// line; draining the pipes keeps a chatty child from blocking on a full pipe.
        /// </summary>
        public Process Start(string fileName, string workingDirectory, params string[] args)
        {
            var startInfo = new ProcessStartInfo(fileName)
            {
                UseShellExecute = false,
                WorkingDirectory = workingDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // ArgumentList passes each argument as a separate item, so paths need no quoting.
            foreach (var arg in args) startInfo.ArgumentList.Add(arg);
            var process = Process.Start(startInfo);
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            processes.Add(process);
            return process;
        }

        /// <summary>
        /// Uses the same three ports as the processes; the register timeout is the caller's, while
        /// the unregister timeout is fixed at 10 s.
        /// </summary>
        public InterProcessConfig ClientConfig(TimeSpan registerTimeout) => new InterProcessConfig
        {
            RpcPort = basePort,
            ClientSideSubscriptionPort = basePort + 1,
            ControllerSideSubscriptionPort = basePort + 2,
            BootUpServer = false,
            RegisterTimeout = registerTimeout,
            UnregisterTimeout = TimeSpan.FromSeconds(10),
        };

        /// <summary>
        /// Each ZeroMQObject is added to disposables; the pair is returned so a test can also watch
        /// raw samples through mq.
        /// </summary>
        public (ZeroMQObject mq, ZeroMQFocuserClient client) Client(string hostId, TimeSpan? registerTimeout = null)
        {
            var config = ClientConfig(registerTimeout ?? TimeSpan.FromSeconds(30));
            var logger = new Logger("TestClient");
            var mq = new ZeroMQObject(hostId, logger, config);
            disposables.Add(mq);
            // Every command waits at most 20 s for its reply.
            var timeout = TimeSpan.FromSeconds(20);
            var controllerConfig = new SteelDriveControllerConfig
            {
                MoveTimeout = timeout, StopTimeout = timeout, ResetTimeout = timeout,
                VariableUpdateTimeout = timeout, ImportTimeout = timeout, ExportTimeout = timeout,
            };
            return (mq, new ZeroMQFocuserClient(mq, controllerConfig, config, logger));
        }

        /// <summary>
        /// ToTask subscribes at once, so calling WaitFor before the action that triggers a sample
        /// does not miss it; Timeout fails the task with a TimeoutException after the given
        /// seconds.
        /// </summary>
        public static Task<T> WaitFor<T>(IObservable<T> sequence, Func<T, bool> predicate, int seconds = 20)
            => sequence.FirstAsync(predicate).Timeout(TimeSpan.FromSeconds(seconds)).ToTask();

        /// <summary>
        /// Hosts started from this test run's copy of the Host (other runs may have their own).
        /// </summary>
        public static Process[] Hosts() => Process.GetProcessesByName(HostProcessName)
            .Where(p => { try { return p.MainModule?.FileName == hostPath; } catch (Exception) { return false; } })
            .ToArray();

        /// <summary>
        /// WaitForExit takes milliseconds, hence seconds × 1000.
        /// </summary>
        public static void AssertExits(Process process, int seconds)
            => Assert.True(process.WaitForExit(seconds * 1000), $"process {process.Id} still running after {seconds} s");

        /// <summary>
        /// Each setting overwrites or adds an attribute on interProcessConfig; a disabled
        /// consoleSink is added under loggingConfig only if none is present.
        /// </summary>
        private static void SetInterProcessConfig(string path, Dictionary<string, string> settings)
        {
            var doc = XDocument.Load(path);
            var element = doc.Root.Element("interProcessConfig");
            foreach (var kv in settings) element.SetAttributeValue(kv.Key, kv.Value);
            // The processes' own logs go to files only.
            var logging = doc.Root.Element("loggingConfig");
            if (logging.Element("consoleSink") == null) logging.Add(new XElement("consoleSink", new XAttribute("enabled", "false")));
            doc.Save(path);
        }

        /// <summary>
        /// Clients go first, then processes in reverse order; Kill runs only on a process not yet
        /// exited, each wait is capped at 5 s, and InvalidOperationException from a process already
        /// gone is ignored.
        /// </summary>
        public void Dispose()
        {
            foreach (var d in disposables) d.Dispose();
            foreach (var p in processes.AsEnumerable().Reverse())
            {
                try { if (!p.HasExited) p.Kill(); p.WaitForExit(5000); } catch (InvalidOperationException) { }
            }

            // Checks again for Hosts of this run's copy, catching one launched by the Supervisor
            // rather than by Start.
            foreach (var host in Hosts())
            {
                try { host.Kill(); host.WaitForExit(5000); } catch (InvalidOperationException) { }
            }
        }
    }
}
