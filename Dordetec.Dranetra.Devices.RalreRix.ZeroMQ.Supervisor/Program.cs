/*
 * Chooses how the supervisor runs. On Windows without an interactive session it hands control to
 * the service manager. Otherwise it builds the supervisor and blocks until Ctrl-C, SIGTERM or the
 * supervisor's own callback sets an event, then disposes the supervisor and cleans up NetMQ. Main
 * returns 1 when construction throws and 0 otherwise.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using Dordetec.Logging;
using Dordetec.Logging.Interfaces;
using NetMQ;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Supervisor
{
    /// <summary>
    /// Starts the supervisor: as a Windows service when the service manager starts it, else as a
    /// console process that ends on Ctrl-C, SIGTERM or when the supervisor ends itself.
    /// </summary>
    public static class Program
    {
        private static readonly ILogger logger = new Logger("SupervisorProgram");

        public static int Main(string[] args)
        {
            // A service has no interactive user session, so UserInteractive is false there; a
            // console launch on Windows takes the console path.
            if (OperatingSystem.IsWindows() && !Environment.UserInteractive)
            {
                RunService();
                return 0;
            }

            using (var finished = new ManualResetEventSlim())
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; finished.Set(); }))
            {
                // Setting Cancel, here and in the SIGTERM handler, keeps the runtime from ending
                // the process at once, so the code after Wait can dispose the supervisor.
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; finished.Set(); };
                Supervisor supervisor;
                try
                {
                    // finished.Set is passed as the stop callback, so the supervisor can end the
                    // wait itself.
                    supervisor = new Supervisor(finished.Set);
                }
                catch (Exception e)
                {
                    logger.Critical("Supervisor did not start: " + e.Message);
                    // Cleanup also runs here because this early return skips the call at the end.
                    NetMQConfig.Cleanup(false);
                    return 1;
                }

                finished.Wait();
                logger.Info("Supervisor stopping");
                supervisor.Dispose();
            }

            NetMQConfig.Cleanup(false);
            return 0;
        }

        /// <summary>
        /// NoInlining keeps the ServiceBase reference in its own method, so the JIT resolves those
        /// types only when RunService is actually called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunService() => ServiceBase.Run(new SupervisorService());

        private class SupervisorService : ServiceBase
        {
            private Supervisor supervisor;

            public SupervisorService()
            {
                // The name that ZeroMQObject.BootUpServer starts.
                ServiceName = Client.ZeroMQObject.serviceName;
            }

            /// <summary>
            /// Stop is the supervisor's stop callback, so a supervisor that ends itself stops the
            /// service, which then runs OnStop.
            /// </summary>
            protected override void OnStart(string[] args) => supervisor = new Supervisor(Stop);

            protected override void OnStop()
            {
                // The null check covers an OnStart that threw before assigning the field.
                supervisor?.Dispose();
                NetMQConfig.Cleanup(false);
            }
        }
    }
}
