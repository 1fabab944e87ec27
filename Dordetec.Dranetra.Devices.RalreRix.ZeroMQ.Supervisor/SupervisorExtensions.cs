using System;
using System.Linq;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data.Commands;
using Dordetec.Logging.Interfaces;
using NetMQ;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Supervisor
{
    public static class SupervisorExtensions
    {
        /// <summary>
        /// A host that is being started or restarted waits for its HostCreated result.
        /// </summary>
        public static bool AwaitsCreatedResult(this HostState state)
            => state == HostState.Connecting || state == HostState.Reconnecting;

        public static void ChangeState(this HostInfo host, HostState state, ILogger logger)
        {
            logger.Info($"Host {host.HostId}: {host.State} -> {state}");
            host.State = state;
        }

        public static bool IsStale(this HostInfo host, DateTimeOffset now, InterProcessConfig config, ILogger logger)
        {
            var silence = now - host.LastHeartbeat;
            var stale = silence > config.CHHeartbeatPeriod;
            if (stale)
                logger.Warning($"Host {host.HostId} sent nothing for {silence}");
            return stale;
        }

        /// <summary>
        /// The client key: the router envelope (every frame before the host id and the command),
        /// hex-encoded because ZeroMQ identities are binary.
        /// </summary>
        public static string GetCommandIssuer(this NetMQMessage message)
            => string.Join("/", message.Take(message.FrameCount - 2)
                .Select(f => BitConverter.ToString(f.ToByteArray()).Replace("-", "")));

        public static NetMQMessage CreateSuccessReply(this NetMQMessage request, ZmqCommand command,
            ISerializer serializer, object payload)
            => CreateReply(request, serializer, new SuccessResult(command.Id, payload));

        public static NetMQMessage CreateFailureReply(this NetMQMessage request, ZmqCommand command, string error,
            ISerializer serializer)
            => CreateReply(request, serializer, new ErrorResult(command.Id, error));

        // The reply keeps the envelope and drops the host id, so the client's dealer gets the
        // result in frame 0.
        private static NetMQMessage CreateReply(NetMQMessage request, ISerializer serializer, CommandResult result)
            => new MessageBuilder()
                .Add(request.Take(request.FrameCount - 2))
                .Add(serializer.Serialize(result))
                .GetMessage();
    }
}
