/*
 * Builds a private copy of the Supervisor's build output in a fresh temporary folder, aims its
 * config and its Host's config at this assembly's ports, and sets the Host's simulated device to
 * known values. It starts the Supervisor with dotnet, waits until its RPC port accepts
 * connections, then stores the port in the Profile and connects one driver that every test in the
 * Supervisor collection shares. Environment variables are changed first so the Profile and the
 * driver write only under that folder. Dispose disconnects the driver, ends the Supervisor and any
 * leftover host, and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using ASCOM.Utilities;
using Dordetec.ControlPatterns.Primitives;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data;
using Xunit;

namespace Ascom.Tests
{
    /// <summary>
    /// Starts the Supervisor from its build output, on the ports of this assembly's config, with a
    /// simulated device of known values behind the Host it starts; gives the tests one driver
    /// connected through it. The ASCOM Profile stand-in is pointed at a folder of its own first.
    /// </summary>
    public sealed class SupervisorFixture : IDisposable
    {
        /// <summary>
        /// Key under which the driver's Profile values, such as "COM Port", are stored.
        /// </summary>
        public const string ProgId = "ASCOM.SteelDriveII.Focuser";
        public const string Port = "virtual1";
        /// <summary>
        /// Written into the Host's mockConfig as the starting values that the driver tests expect
        /// to read back.
        /// </summary>
        public const int MockPosition = 4000;
        public const int MockLimit = 12000;
        public const int MockMicronsPerStep = 3;

        private const string SupervisorName = "Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Supervisor";
        private const string HostName = "Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.ControllerHost";

        /// <summary>
        /// A GUID with format N (32 hex digits, no dashes) gives each run its own folder, so runs
        /// never share copied files or Profile data.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ascom-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Process supervisor;
        /// <summary>
        /// Last lines of Supervisor output, kept only to explain a failed start.
        /// </summary>
        private readonly Queue<string> supervisorOutput = new Queue<string>();

        public SupervisorFixture()
        {
            // Read by the Profile stand-in (ApplicationData under Mono) before its first use.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
            // The driver logs under %ProgramData%, which Mono does not set.
            Environment.SetEnvironmentVariable("ProgramData", Path.Combine(folder, "programdata"));

            var ipc = ConfigLoader.LoadFromDefaultConfig<InterProcessConfig>(InterProcessConfig.SectionName);
            // Trimmed so Path.GetDirectoryName and Path.GetFileName see the last folder name, not
            // an empty segment after a trailing separator.
            string testDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            // Goes up two folders, then into the Supervisor project with the same last folder
            // name: from out/Ascom.Tests/net48 it reaches out/<SupervisorName>/net48.
            string source = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(testDir)), SupervisorName, Path.GetFileName(testDir));
            Copy(source, folder);
            // Both configs get the same three ports as this assembly, so the Supervisor, its Host
            // and the driver all meet on them.
            Configure(Path.Combine(folder, SupervisorName + ".dll.config"), ipc, false);
            Configure(Path.Combine(folder, "host", HostName + ".dll.config"), ipc, true);

            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(folder, SupervisorName + ".dll")}\"")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            supervisor = Process.Start(start);
            // Both streams feed Keep, and the two events can run on different threads, which is
            // why Keep locks.
            supervisor.OutputDataReceived += (s, e) => Keep(e.Data);
            supervisor.ErrorDataReceived += (s, e) => Keep(e.Data);
            supervisor.BeginOutputReadLine();
            supervisor.BeginErrorReadLine();

            // A TCP connect on the RPC port is the readiness signal, tried every 100 ms for up to
            // 30 s.
            if (!Wait.Until(() => Listens(ipc.RpcPort), TimeSpan.FromSeconds(30)))
            {
                // Dispose runs here with Driver still null; the null-conditional call skips it and
                // the process and folder are still cleaned up.
                Dispose();
                throw new Exception("The Supervisor did not start:\n" + string.Join("\n", supervisorOutput));
            }

            try
            {
                using (var profile = new Profile())
                {
                    profile.DeviceType = "Focuser";
                    // Same Profile key the driver's setup dialog edits, so the new driver connects
                    // to this port.
                    profile.WriteValue(ProgId, "COM Port", Port);
                }

                Driver = new ASCOM.SteelDriveII.Focuser();
                Driver.Connected = true;
            }
            catch
            {
                // A constructor that throws leaves no object for anyone to dispose, so it cleans
                // up itself before rethrowing.
                Dispose();
                throw;
            }
        }

        public ASCOM.SteelDriveII.Focuser Driver { get; private set; }

        public void Dispose()
        {
            try
            {
                // Driver disposal comes first, so the Supervisor is stopped in the finally even if
                // it throws.
                Driver?.Dispose();
            }
            finally
            {
                if (!supervisor.HasExited)
                {
                    // SIGTERM lets the Supervisor kill its hosts before it ends.
                    Process.Start("kill", "-TERM " + supervisor.Id).WaitForExit();
                    // Waits at most 15000 ms for a graceful exit, then kills it outright.
                    if (!supervisor.WaitForExit(15000))
                    {
                        supervisor.Kill();
                    }
                }

                KillLeftHosts();
                // Deletes recursively, copied build output and the Profile and log folders
                // included.
                Directory.Delete(folder, true);
            }
        }

        // A host started from this fixture's folder outlives a Supervisor that had to be killed.
        private void KillLeftHosts()
        {
            // Only Linux /proc entries named by a number are processes; the others are skipped by
            // TryParse.
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                if (!int.TryParse(Path.GetFileName(dir), out int pid)) continue;
                try
                {
                    // The cmdline file holds the program and its arguments separated by NUL, so
                    // only a process whose program path lies under this folder matches.
                    if (File.ReadAllText(Path.Combine(dir, "cmdline")).StartsWith(folder, StringComparison.Ordinal))
                    {
                        Process.GetProcessById(pid).Kill();
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is InvalidOperationException)
                {
                }
            }
        }

        private void Keep(string line)
        {
            lock (supervisorOutput)
            {
                // A null line marks the end of a stream and is not stored.
                if (line != null) supervisorOutput.Enqueue(line);
                // Caps the queue at 50: the 51st line drops the oldest.
                if (supervisorOutput.Count > 50) supervisorOutput.Dequeue();
            }
        }

        private static bool Listens(int port)
        {
            try
            {
                // The TcpClient constructor connects at once; an open socket is closed
                // immediately, since only the connect matters.
                using (new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static void Configure(string configFile, InterProcessConfig ipc, bool host)
        {
            XDocument config = XDocument.Load(configFile);
            XElement section = config.Root.Element("interProcessConfig");
            section.SetAttributeValue("rpcPort", ipc.RpcPort);
            section.SetAttributeValue("clientSideSubscriptionPort", ipc.ClientSideSubscriptionPort);
            section.SetAttributeValue("controllerSideSubscriptionPort", ipc.ControllerSideSubscriptionPort);
            if (host)
            {
                // Only the Host's config has a mockConfig section, hence the host flag.
                XElement mock = config.Root.Element("mockConfig");
                mock.SetAttributeValue("initialPosition", MockPosition);
                mock.SetAttributeValue("initialLimit", MockLimit);
                mock.SetAttributeValue("initialMicronsPerStep", MockMicronsPerStep);
            }

            config.Save(configFile);
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }

            foreach (string dir in Directory.GetDirectories(from))
            {
                // Folders named logs are skipped at every depth, so old log output is not copied
                // into the test folder.
                if (Path.GetFileName(dir) != "logs")
                {
                    Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
                }
            }
        }
    }

    /// <summary>
    /// Ties SupervisorFixture to the collection name, so the classes marked with it share one
    /// fixture, created once and disposed after their last test.
    /// </summary>
    [CollectionDefinition("Supervisor")]
    public class SupervisorCollection : ICollectionFixture<SupervisorFixture>
    {
    }

    internal static class Wait
    {
        /// <summary>
        /// Evaluates the condition first, so a condition already true returns at once; otherwise it
        /// rechecks every 100 ms and gives up when the check after the deadline still fails,
        /// returning false instead of throwing.
        /// </summary>
        public static bool Until(Func<bool> condition, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > timeout) return false;
                Thread.Sleep(100);
            }

            return true;
        }
    }
}
