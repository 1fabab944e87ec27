using System;
using System.Diagnostics;
using System.IO;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data;
using Dordetec.Logging.Interfaces;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Supervisor
{
    /// <summary>
    /// Starts and kills host processes. The host is started from its own executable (apphost), so
    /// its executable path tells it apart from the supervisor and from other .NET processes.
    /// </summary>
    public class ProcessUtils
    {
        private readonly ILogger logger;
        private readonly string hostPath;

        public ProcessUtils(ILogger logger, InterProcessConfig config)
        {
            this.logger = logger;
            if (string.IsNullOrEmpty(config.HostExecutable))
                throw new Exception("interProcessConfig hostExecutable is not set");
            // A relative path is taken from the supervisor's own folder.
            hostPath = Path.GetFullPath(config.HostExecutable, AppContext.BaseDirectory);
            if (!File.Exists(hostPath) && File.Exists(hostPath + ".exe"))
                hostPath += ".exe";
        }

        public Process CreateHostProcess(string hostId)
        {
            var startInfo = new ProcessStartInfo(hostPath)
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(hostPath),
            };
            startInfo.ArgumentList.Add(hostId);
            var process = Process.Start(startInfo);
            logger.Info($"Started host {hostId} from {hostPath} as process {process.Id}");
            return process;
        }

        public void KillHost(HostInfo host)
        {
            var process = host.Process;
            if (process == null) return;
            Kill(process);
        }

        /// <summary>
        /// Kills every process started from the configured host executable, never this process.
        /// Matched by path: Linux cuts process names to 15 characters.
        /// </summary>
        public void KillAllHosts()
        {
            var ownId = Environment.ProcessId;
            foreach (var process in Process.GetProcesses())
            {
                if (process.Id != ownId && RunsHostExecutable(process))
                    Kill(process);
            }
        }

        private bool RunsHostExecutable(Process process)
        {
            try
            {
                return string.Equals(process.MainModule?.FileName, hostPath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Processes of other users cannot be inspected; they are not ours.
                return false;
            }
        }

        private void Kill(Process process)
        {
            try
            {
                if (process.HasExited) return;
                logger.Info($"Killing host process {process.Id}");
                process.Kill();
                process.WaitForExit(5000);
            }
            catch (Exception e)
            {
                logger.Warning($"Killing host process failed: {e.Message}");
            }
        }
    }
}
