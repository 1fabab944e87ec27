/*
 * Mutable record the supervisor keeps for each host id. Only HostId is fixed at construction; the
 * owning code changes the state, process, timestamps and collections. A new instance starts in
 * HostState.Initial with no process, no clients and no awaiters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Supervisor
{
    /// <summary>
    /// What the supervisor knows about one host id: its process, state, clients and pending
    /// Register calls.
    /// </summary>
    public class HostInfo
    {
        public HostInfo(string hostId)
        {
            HostId = hostId;
        }

        public string HostId { get; }

        public HostState State { get; set; } = HostState.Initial;

        public Process Process { get; set; }

        public DateTimeOffset LastHeartbeat { get; set; }

        public DateTimeOffset ControllerHostConnectStarted { get; set; }

        public DateTimeOffset ControllerHostReconnected { get; set; }

        public DateTimeOffset ControllerHostDisconnectStarted { get; set; }

        public Guid DisconnectCommandId { get; set; }

        public ICollection<FinishAwaiter> Awaiters { get; } = new List<FinishAwaiter>();

        /// <summary>
        /// A set of strings, so registering the same client string twice stores it once.
        /// </summary>
        public ISet<string> Clients { get; } = new HashSet<string>();

        public override string ToString() => $"{HostId} ({State}, {Clients.Count} clients)";
    }
}
