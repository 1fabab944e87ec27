/*
 * Starts a separate RabbitMQ node for the logging tests and opens connections to it. The
 * constructor picks free ports and writes an empty plugin list into a new directory. It points the
 * node's data, log and network settings at these through environment variables. It then retries
 * Connect until it succeeds, the node exits or a minute passes. Dispose kills the node's process
 * tree and stops epmd only if port 4369 was not listening beforehand. It then deletes the
 * directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RabbitMQ.Client;

namespace Logging.Tests
{
    /// <summary>
    /// A private RabbitMQ node (Debian's rabbitmq-server) on 127.0.0.1 and a free port, with its
    /// data in a temporary directory; killed and removed at the end.
    /// </summary>
    public sealed class Broker : IDisposable
    {
        private const string Server = "/usr/lib/rabbitmq/bin/rabbitmq-server";
        private static readonly TimeSpan startTimeout = TimeSpan.FromSeconds(60);

        private readonly Process process;
        private readonly string directory = Path.Combine(Path.GetTempPath(), "logging-tests-broker-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Checked in the field initializer, before the constructor starts any node. So a listener
        /// already present on 4369 is not treated as one this broker started.
        /// </summary>
        private readonly bool epmdWasRunning = IsListening(4369);

        public Broker()
        {
            Port = FreePort();
            Directory.CreateDirectory(directory);
            // Writes an empty Erlang list, so the node starts with no plugins enabled.
            File.WriteAllText(Path.Combine(directory, "enabled_plugins"), "[].");

            var start = new ProcessStartInfo(Server) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // Putting the port in the node name gives brokers running side by side different node
            // names.
            start.Environment["RABBITMQ_NODENAME"] = "loggingtests" + Port + "@localhost";
            start.Environment["RABBITMQ_NODE_IP_ADDRESS"] = "127.0.0.1";
            start.Environment["RABBITMQ_NODE_PORT"] = Port.ToString();
            // A second free port, used for Erlang distribution, which the next two settings bind
            // to loopback like the AMQP listener.
            start.Environment["RABBITMQ_DIST_PORT"] = FreePort().ToString();
            start.Environment["RABBITMQ_SERVER_ADDITIONAL_ERL_ARGS"] = "-kernel inet_dist_use_interface {127,0,0,1}";
            start.Environment["ERL_EPMD_ADDRESS"] = "127.0.0.1";
            start.Environment["RABBITMQ_MNESIA_BASE"] = Path.Combine(directory, "mnesia");
            start.Environment["RABBITMQ_LOG_BASE"] = Path.Combine(directory, "log");
            start.Environment["RABBITMQ_ENABLED_PLUGINS_FILE"] = Path.Combine(directory, "enabled_plugins");
            process = Process.Start(start);
            // Output is redirected, so both streams are read asynchronously. A pipe left unread
            // could fill up and stall the server.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            var deadline = DateTime.UtcNow + startTimeout;
            while (true)
            {
                try
                {
                    using (Connect())
                        return;
                }
                catch (Exception) when (DateTime.UtcNow < deadline && !process.HasExited)
                {
                    Thread.Sleep(500);
                }
            }
        }

        public int Port { get; }

        public IConnection Connect()
        {
            return new ConnectionFactory { Endpoint = new AmqpTcpEndpoint(new Uri("amqp://127.0.0.1:" + Port)) }.CreateConnection();
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill(true);
            process.WaitForExit(10000);
            process.Dispose();

            // The node starts the port mapper daemon when none runs; it stops once no node is left.
            if (!epmdWasRunning)
                using (var epmd = Process.Start(new ProcessStartInfo("epmd", "-kill") { UseShellExecute = false, RedirectStandardOutput = true }))
                    epmd.WaitForExit(5000);

            Directory.Delete(directory, true);
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, which is read back before the
            // listener is stopped.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool IsListening(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    // A refused connection throws SocketException, which is taken to mean nothing
                    // is listening.
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
