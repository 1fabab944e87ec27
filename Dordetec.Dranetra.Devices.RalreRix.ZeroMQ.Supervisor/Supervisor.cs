/*
 * Runs a local ZeroMQ broker that starts a host process when a client asks for one, relays RPC
 * traffic between clients and those processes, and calls a termination callback once no host has
 * existed for a configured delay. A ROUTER socket takes commands from clients and results from
 * hosts, telling them apart by a HOST_ identity prefix. All outgoing router traffic passes through
 * one queue that is sent from a separate thread under a socket lock. An XSUB/XPUB proxy forwards
 * host samples to clients, and a subscriber on the client side of the proxy turns each sample into
 * a heartbeat for its host. Each host moves through HostState under a shared lock, driven by
 * client commands, host results and three periodic timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using NetMQ;
using NetMQ.Sockets;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data.Commands;
using Dordetec.ControlPatterns.Primitives;
using Dordetec.Logging;
using Dordetec.Logging.Interfaces;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Supervisor
{
    /// <summary>
    /// Lifecycle of one host entry. Initial is an entry just created for an unknown host id.
    /// Connecting means a process was launched and the supervisor waits for its HostCreated result.
    /// Reconnecting means a stale connected host was killed and relaunched. Disconnecting means a
    /// Disconnect command was sent and the supervisor waits for its result or for
    /// UnregisterTimeout.
    /// </summary>
    public enum HostState
    {
        Initial,
        Connecting,
        Connected,
        Reconnecting,
        Disconnecting,
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public class Supervisor : IDisposable
    {
        private static readonly ISerializer serializer = new JsonSerializer();
        private static readonly ILogger logger = new Logger("Supervisor");
        /// <summary>
        /// Host entries keyed by host id, which is the same string the hosts use as their router
        /// identity. Read and changed only under hostsMutex.
        /// </summary>
        private readonly Dictionary<string, HostInfo> hosts = new Dictionary<string, HostInfo>();
        /// <summary>
        /// Guards hosts and every HostInfo in it. The poller thread, the sample thread and the
        /// timer callbacks all take it. RemoveHost takes it again while callers already hold it,
        /// which works because C# lock is reentrant.
        /// </summary>
        private readonly object hostsMutex = new object();
        /// <summary>
        /// Every message that leaves the RPC router is pushed here and sent one at a time by a
        /// single observer off the poller thread. This keeps replies and forwarded commands in push
        /// order.
        /// </summary>
        private readonly Subject<NetMQMessage> rpcSendingQueue = new Subject<NetMQMessage>();
        /// <summary>
        /// One lock for all socket sends and receives. Sends run on the queue's thread while
        /// receives run on the poller thread, and the sockets must not be used from both at once.
        /// </summary>
        private readonly object socketsMutex = new object();
        /// <summary>
        /// Carries the host id parsed from each received sample to OnSampleArrived on its own
        /// thread, so the poller thread never waits on hostsMutex for heartbeats.
        /// </summary>
        private readonly Subject<string> samplePacks = new Subject<string>();
        private readonly XPublisherSocket xpub;
        private readonly XSubscriberSocket xsub;
        private readonly SubscriberSocket eavesdropper;
        private readonly RouterSocket rpcRouter;
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();
        private readonly NetMQPoller poller;
        private readonly Proxy proxy;
        private readonly ProcessUtils processUtils;
        private readonly InterProcessConfig interProcessConfig;
        private bool disposed;
        /// <summary>
        /// True when no hosts remain, which starts the termination countdown; false when a host is
        /// being registered or created, which cancels it.
        /// </summary>
        private readonly Subject<bool> allowTerminationCountdownSequence = new Subject<bool>();

        /// <summary>
        /// suicideProcedure is invoked at most once, after SupervisorTerminationDelay passes with
        /// the countdown never set back to false. The countdown is already running at construction,
        /// so a supervisor that never gets a registration will terminate. Any failure here is
        /// logged and rethrown.
        /// </summary>
        public Supervisor(Action suicideProcedure)
        {
            try
            {
                logger.Info("Starting supervisor ctor");
                interProcessConfig = ConfigLoader.LoadFromDefaultConfig<InterProcessConfig>("interProcessConfig");
                ConfigLoader.LoadFromDefaultConfig<SteelDriveControllerConfig>("steelDriveControllerConfig");
                processUtils = new ProcessUtils(logger, interProcessConfig);
                processUtils.KillAllHosts();

                logger.Verbose("Creating 0MQ stack");
                xpub = new XPublisherSocket();
                logger.Verbose("Created XPUB");
                xsub = new XSubscriberSocket();
                logger.Verbose("Created XSUB");
                eavesdropper = new SubscriberSocket();
                logger.Verbose("Created eavesdropper");
                rpcRouter = new RouterSocket();
                logger.Verbose("Created router");
                // publishers will bind. subscribers will connect

                rpcRouter.Bind("tcp://127.0.0.1:" + interProcessConfig.RpcPort);
                logger.Verbose("Router bound");

                // ReSharper disable once StringLiteralTypo
                eavesdropper.Connect("tcp://127.0.0.1:" + interProcessConfig.ClientSideSubscriptionPort);
                logger.Verbose("Eavesdropper connected");

                xsub.Bind("tcp://127.0.0.1:" + interProcessConfig.ControllerSideSubscriptionPort);
                logger.Verbose("XSUB bound");
                xpub.Bind("tcp://127.0.0.1:" + interProcessConfig.ClientSideSubscriptionPort);
                logger.Verbose("XPUB bound");

                // Its subscription passes through XPUB and the proxy to XSUB, so publishers send
                // every topic and each sample reaches OnSampleArrived.
                eavesdropper.SubscribeToAnyTopic();
                logger.Verbose("Eavesdropper subscribed to all topics");

                // The proxy and both ReceiveReady handlers run on this poller's single thread once
                // RunAsync is called.
                poller = new NetMQPoller { xpub, xsub, eavesdropper, rpcRouter };
                logger.Verbose("Created poller with the sockets added");

                rpcRouter.ReceiveReady += OnRpcRouterReceived;
                eavesdropper.ReceiveReady += OnEavesdropperReceived;
                logger.Verbose("Events assigned");

                proxy = new Proxy(xsub, xpub, poller: poller);
                proxy.Start();
                logger.Verbose("Proxy started");
                poller.RunAsync();
                logger.Verbose("Poller polling");

                // The sender for rpcSendingQueue. A failed send is logged and dropped, so the
                // client gets no reply for that message.
                subscriptions.Add(
                    rpcSendingQueue.ObserveOn(NewThreadScheduler.Default)
                        .Subscribe(m =>
                        {
                            try
                            {
                                logger.Info("RPC sending: " + m.Sanitize());
                                lock (socketsMutex)
                                    rpcRouter.SendMultipartMessage(m);
                                logger.Info("RPC sent");
                            }
                            catch (Exception e)
                            {
                                logger.Error($"Sending to RPC router message {m} failed: {e.Message}");
                            }
                        }));

                subscriptions.Add(samplePacks.ObserveOn(NewThreadScheduler.Default).Subscribe(OnSampleArrived));

                // Every CHHeartbeatPeriod, connected hosts whose heartbeat is stale are restarted.
                // Interval callbacks run on pool threads, so they contend with RPC handling for
                // hostsMutex.
                subscriptions.Add(
                    Observable.Interval(interProcessConfig.CHHeartbeatPeriod)
                        .Subscribe(i => { CheckHostsCondition(); })
                );

                // Because the timer period equals RegisterTimeout, a host can stay Connecting for
                // almost twice that long. With a 10 s timeout and a connect started 1 s after a
                // tick, the next tick sees 9 s and keeps it, and the tick after that sees 19 s and
                // removes it.
                subscriptions.Add(
                    Observable.Interval(interProcessConfig.RegisterTimeout)
                        .Subscribe(i => { CheckConnectTimeout(); })
                );

                subscriptions.Add(
                    Observable.Interval(interProcessConfig.UnregisterTimeout)
                        .Subscribe(i => { CheckDisconnectTimeout(); })
                );

                // DistinctUntilChanged drops repeated values. A true value maps to a one-shot
                // timer and a false value to an empty sequence, and Switch cancels any running
                // timer when the next value arrives. FirstAsync ends the chain after the first
                // timer tick, so the callback runs once.
                subscriptions.Add(
                    allowTerminationCountdownSequence
                        .ObserveOn(NewThreadScheduler.Default)
                        .StartWith(true)
                        .DistinctUntilChanged()
                        .Do(b => logger.Info($"allowTerminationCountdown={b}"))
                        .Select(
                            kill => kill
                                ? Observable.Timer(interProcessConfig.SupervisorTerminationDelay)
                                : Observable.Empty<long>()
                        )
                        .Switch()
                        .FirstAsync()
                        .Subscribe(i => { suicideProcedure(); })
                );

                logger.Info("Supervisor started");
            }
            catch (Exception e)
            {
                logger.Error("ctor failed: " + e.GetFlatMessage("\n"));
                throw;
            }
        }

        /// <summary>
        /// Drops hosts that stayed Disconnecting longer than UnregisterTimeout, which kills their
        /// processes. Clients were already answered when they unregistered.
        /// </summary>
        private void CheckDisconnectTimeout()
        {
            var now = DateTimeOffset.UtcNow;
            lock (hostsMutex)
            {
                var toRemove = hosts.Where(h => h.Value.State == HostState.Disconnecting &&
                                                now - h.Value.ControllerHostDisconnectStarted >
                                                interProcessConfig.UnregisterTimeout).ToList();
                foreach (var kvp in toRemove)
                    RemoveHost(kvp.Key);
            }
        }

        /// <summary>
        /// Hosts stuck Connecting get failure replies for every waiting register command before
        /// removal. Hosts stuck Reconnecting are removed without replies, because they have no
        /// waiters from this path.
        /// </summary>
        private void CheckConnectTimeout()
        {
            var now = DateTimeOffset.UtcNow;
            lock (hostsMutex)
            {
                var toRemove = hosts.Where(h => h.Value.State == HostState.Connecting &&
                                                now - h.Value.ControllerHostConnectStarted >
                                                interProcessConfig.RegisterTimeout).ToList();
                foreach (var kvp in toRemove)
                {
                    foreach (var awaiter in kvp.Value.Awaiters) SendFailure(awaiter.Message, awaiter.Command,
                        $"Connect timed out {interProcessConfig.RegisterTimeout}");

                    RemoveHost(kvp.Key);
                }

                toRemove = hosts.Where(h => h.Value.State == HostState.Reconnecting &&
                                            now - h.Value.ControllerHostReconnected >
                                            interProcessConfig.RegisterTimeout).ToList();
                foreach (var kvp in toRemove)
                {
                    RemoveHost(kvp.Key);
                }
            }
        }

        /// <summary>
        /// A sample for an unknown or already removed host id is ignored. Any other sample
        /// refreshes the heartbeat that IsStale checks.
        /// </summary>
        private void OnSampleArrived(string hostId)
        {
            lock (hostsMutex)
            {
                HostInfo host;
                if (!hosts.TryGetValue(hostId, out host)) return;
                host.LastHeartbeat = DateTimeOffset.UtcNow;
            }
        }

        private void OnEavesdropperReceived(object sender, NetMQSocketEventArgs e)
        {
            // Drains every pending message in one ready event. A bad message is logged and the
            // loop goes on to the next one. HasIn is checked under the socket lock so that the
            // check and the receive see the same state.
            while (true)
                try
                {
                    NetMQMessage messagePack;
                    lock (socketsMutex)
                    {
                        if (!e.Socket.HasIn) break;
                        // ReSharper disable once RedundantArgumentDefaultValue
                        messagePack = e.Socket.ReceiveMultipartMessage(4);
                    }

                    // Only the topic frame is used, and the host id is parsed from it.
                    var hostId = messagePack[0].ConvertToString(Encoding.UTF8).ParseHostIdFromSampleTopic();
                    samplePacks.OnNext(hostId);
                }
                catch (Exception exception)
                {
                    logger.Error("OnEavesdropperReceived failed: " + exception.GetFlatFullInfo("\n"));
                }
        }

        /// <summary>
        /// Drains the router the same way the eavesdropper handler does. Frame 0 is the sender's
        /// router identity: an identity starting with HOST_ marks a host process, and any other
        /// identity marks a client. Exceptions, including the ones ProcessRpcCall throws for
        /// unknown commands or states, are logged and no reply is sent.
        /// </summary>
        private void OnRpcRouterReceived(object s, NetMQSocketEventArgs e)
        {
            while (true)
                try
                {
                    NetMQMessage message;
                    lock (socketsMutex)
                    {
                        if (!e.Socket.HasIn) break;
                        // ReSharper disable once RedundantArgumentDefaultValue
                        message = e.Socket.ReceiveMultipartMessage(4);
                    }

                    // At least an identity frame and a payload frame are needed. A shorter message
                    // is logged by the catch below and then skipped.
                    if (message.FrameCount < 2)
                        throw new Exception("Message too short: " + message);

                    var hostId = message[0].ConvertToString(Encoding.UTF8);

                    if (hostId.StartsWith("HOST_"))
                    {
                        // message routed from host
                        lock (hostsMutex)
                        {
                            HostInfo host;
                            if (hosts.TryGetValue(hostId, out host))
                            {
                                // The last frame holds the serialized result. For a host id not in
                                // hosts, nothing is deserialized, but the message is still
                                // forwarded below.
                                var result = serializer.Deserialize<CommandResult>(message.Last.Buffer);

                                logger.Verbose($"Received some result from {hostId} which is in {host.State}");

                                // Awaiting clients are answered only when a HostCreated result
                                // arrives. Any other result passes through unchanged.
                                if (host.State.AwaitsCreatedResult())
                                {
                                    // let's see is it a host created response
                                    var createdResult = result as HostCreated;
                                    if (createdResult != null)
                                    {
                                        if (createdResult.Succeeded)
                                        {
                                            logger.Info("HostCreated success");
                                            allowTerminationCountdownSequence.OnNext(false);
                                            foreach (var awaiter in host.Awaiters)
                                            {
                                                // Issuers become clients only on a first connect. In
                                                // any other awaiting state the waiters are answered,
                                                // but no client is added.
                                                if (host.State == HostState.Connecting)
                                                {
                                                    var issuer = awaiter.Message.GetCommandIssuer();
                                                    logger.Info("Adding issuer " + issuer + " as a client to " +
                                                                hostId);
                                                    host.Clients.Add(issuer);
                                                }

                                                SendSuccess(awaiter.Message, awaiter.Command);
                                            }

                                            host.ChangeState(HostState.Connected, logger);
                                        }
                                        else
                                        {
                                            logger.Error("HostCreated error: " + createdResult.Error);
                                            foreach (var awaiter in host.Awaiters)
                                                SendFailure(awaiter.Message, awaiter.Command, createdResult.Error);
                                            logger.Verbose("Failure responses sent. Removing host.");
                                            // A failed creation fails every waiter, then kills and
                                            // forgets the host. If that was the last host, the
                                            // termination countdown restarts.
                                            RemoveHost(host.HostId);
                                        }
                                    }
                                }

                                // The Disconnect result is matched by the command id stored in
                                // HandleUnregisterCommand. The break leaves the receive loop, so
                                // this result is not forwarded to any client.
                                if ((host.State == HostState.Disconnecting) &&
                                    host.DisconnectCommandId == result.ReferenceId)
                                {
                                    // we can remove it as it has succeeded to stop
                                    logger.Info($"Received DisconnectCH result from {hostId}. Killing.");
                                    RemoveHost(hostId);
                                    break;
                                }
                            }
                        }

                        // let's remove the first package part (hostId header)
                        message.RemoveFrame(message[0]);
                        logger.Info($"Routing result from {hostId}: " + message.Sanitize());
                        rpcSendingQueue.OnNext(message);
                    }
                    else
                    {
                        // message from client
                        ProcessRpcCall(message);
                    }
                }
                catch (Exception exception)
                {
                    logger.Error("OnRpcReceived failed: " + exception.GetFlatFullInfo("\n"));
                }
        }

        /// <summary>
        /// Client frames are the router-added identity frames, then the target host id, then the
        /// serialized command. Replies are built from the original message, and each branch below
        /// either answers at once, queues a waiter, or forwards the command to the host.
        /// </summary>
        private void ProcessRpcCall(NetMQMessage commandMessage)
        {
            var messageSize = commandMessage.FrameCount;
            // The last frame is the command and the frame before it is the host id, whatever
            // number of identity frames come first.
            var command = serializer.Deserialize<ZmqCommand>(commandMessage[messageSize - 1].Buffer);
            var hostId = commandMessage[messageSize - 2].ConvertToString(Encoding.UTF8);
            logger.Info($"Got {command} {command.Id} for {hostId}");
            lock (hostsMutex)
            {
                HostInfo host;

                if (!hosts.TryGetValue(hostId, out host))
                {
                    // Unregistering from a host that does not exist counts as done, so no entry is
                    // created for it.
                    if (command is UnregisterCommand)
                    {
                        logger.Info($"Received UnregisterCommand ({hostId}) from issuer " + commandMessage.GetCommandIssuer() +
                                    ", but there is no such host. Immediate success.");
                        SendSuccess(commandMessage, command);
                        return;
                    }

                    // Any other command for an unknown host creates an entry in Initial. A
                    // non-register command then fails, and the entry is removed again.
                    host = new HostInfo(hostId);
                    hosts[hostId] = host;
                    // continue processing
                }

                // Only a register command can start a host. It cancels the termination countdown,
                // launches the process and waits for HostCreated. The heartbeat is set now so the
                // new host is not seen as stale before its first sample.
                if (host.State == HostState.Initial)
                {
                    if (command is RegisterCommand)
                    {
                        allowTerminationCountdownSequence.OnNext(false);
                        host.Process = processUtils.CreateHostProcess(hostId);

                        host.ChangeState(HostState.Connecting, logger);
                        host.Awaiters.Add(new FinishAwaiter(commandMessage, command));
                        host.LastHeartbeat = DateTimeOffset.UtcNow;
                        host.ControllerHostConnectStarted = DateTimeOffset.UtcNow;
                    }
                    else
                    {
                        SendFailure(commandMessage, command, $"Cannot execute {command} while {host.State}.");
                        RemoveHost(hostId);
                    }
                }
                else if (host.State == HostState.Connecting)
                {
                    // Further registers during startup join the waiter list and are all answered
                    // when HostCreated arrives. Other commands fail, but the entry is kept.
                    if (command is RegisterCommand)
                    {
                        allowTerminationCountdownSequence.OnNext(false);
                        host.Awaiters.Add(new FinishAwaiter(commandMessage, command));
                    }
                    else
                    {
                        SendFailure(commandMessage, command, $"Cannot execute {command} while {host.State}.");
                    }
                }
                else if (host.State == HostState.Reconnecting)
                {
                    SendFailure(commandMessage, command, $"Cannot execute {command} while {host.State}.");
                }
                else if (host.State == HostState.Disconnecting)
                {
                    if (command is UnregisterCommand)
                    {
                        HandleUnregisterCommand(commandMessage, command, hostId, host);
                    }
                    else
                    {
                        SendFailure(commandMessage, command, $"Cannot execute {command} while {host.State}.");
                    }
                }
                else if (host.State == HostState.Connected)
                {
                    // A register on a running host just adds the issuer as a client and succeeds
                    // at once.
                    if (command is RegisterCommand)
                    {
                        var issuer = commandMessage.GetCommandIssuer();
                        logger.Info($"{hostId} already connected. Adding issuer {issuer}");
                        host.Clients.Add(issuer);
                        SendSuccess(commandMessage, command);
                    }
                    else if (command is UnregisterCommand)
                    {
                        HandleUnregisterCommand(commandMessage, command, hostId, host);
                    }
                    else if (command is ExecutingCommand || command is IFocuserVariableSetterCommand)
                    {
                        // supervisor's business done, let us redirect the call to the host
                        var message = RearrangeRpcMessageForHost(commandMessage);
                        rpcSendingQueue.OnNext(message);
                    }
                    else
                    {
                        throw new Exception("Unknown command type: " + command);
                    }
                }
                else
                {
                    throw new Exception($"Unknown HostState={host.State} for {hostId}");
                }
            }
        }

        /// <summary>
        /// Removes the issuer and confirms at once. When no clients remain, the host moves to
        /// Disconnecting and is sent a Disconnect command whose id is kept to match its result. In
        /// Disconnecting with no clients left, each further unregister sends a new Disconnect and
        /// restarts the timeout.
        /// </summary>
        private void HandleUnregisterCommand(NetMQMessage commandMessage, ZmqCommand command, string hostId,
            HostInfo host)
        {
            var issuer = commandMessage.GetCommandIssuer();
            host.Clients.Remove(issuer);
            SendSuccess(commandMessage, command);
            logger.Verbose(
                $"Unregistered a client {issuer} for {host}. Number of clients left: {host.Clients.Count}.");
            if (!host.Clients.Any())
            {
                // ReSharper disable once RedundantArgumentDefaultValue
                host.ChangeState(HostState.Disconnecting, logger);
                host.ControllerHostDisconnectStarted = DateTimeOffset.UtcNow;
                var executingCommand =
                    new ExecutingCommand(ExecutingCommandName.Disconnect, interProcessConfig.UnregisterTimeout);
                host.DisconnectCommandId = executingCommand.Id;

                // Frame 0 is the host id, so the router delivers the command to that host's
                // identity.
                rpcSendingQueue.OnNext(new MessageBuilder()
                    .Add(hostId)
                    .Add(serializer.Serialize(executingCommand))
                    .GetMessage());
            }
        }

        /// <summary>
        /// Moves the host id to the front so the router sends the message to that host, and keeps
        /// the client identity frames behind it for the reply path. For example, [client, HOST_a,
        /// cmd] becomes [HOST_a, client, cmd].
        /// </summary>
        private static NetMQMessage RearrangeRpcMessageForHost(NetMQMessage message)
        {
            var n = message.FrameCount;
            return new MessageBuilder()
                .Add(message[n - 2])
                .Add(message.Take(n - 2))
                .Add(message[n - 1])
                .GetMessage();
        }

        /// <summary>
        /// A connected host that IsStale reports as stale is killed and relaunched in Reconnecting.
        /// CheckConnectTimeout removes it if it is not created again within RegisterTimeout.
        /// </summary>
        private void CheckHostsCondition()
        {
            logger.Verbose("Checking hosts condititions");

            DateTimeOffset now;
            lock (hostsMutex)
            {
                now = DateTimeOffset.UtcNow;
                // remove stale hosts
                var toRemove = hosts
                    .Where(h => h.Value.State == HostState.Connected &&
                                h.Value.IsStale(now, interProcessConfig, logger)
                    )
                    .ToList();

                logger.Verbose($"Checking hosts condititions: {toRemove.Count}/{hosts.Count}");

                foreach (var kvp in toRemove)
                {
                    kvp.Value.ChangeState(HostState.Reconnecting, logger);
                    processUtils.KillHost(kvp.Value);
                    kvp.Value.Process = processUtils.CreateHostProcess(kvp.Key);
                    kvp.Value.ControllerHostReconnected = DateTimeOffset.UtcNow;
                }
            }
        }

        /// <summary>
        /// The reply is built from the incoming message and command and queued like every other
        /// router send.
        /// </summary>
        private void SendFailure(NetMQMessage message, ZmqCommand command, string error)
        {
            rpcSendingQueue.OnNext(message.CreateFailureReply(command, error, serializer));
        }

        private void SendSuccess(NetMQMessage message, ZmqCommand command, object payload = null)
        {
            rpcSendingQueue.OnNext(message.CreateSuccessReply(command, serializer, payload));
        }

        /// <summary>
        /// Kills and forgets the host if it exists. Whenever the table ends up empty, true is
        /// pushed even if nothing was removed, and DistinctUntilChanged ignores repeats.
        /// </summary>
        private void RemoveHost(string hostId)
        {
            lock (hostsMutex)
            {
                HostInfo host;
                if (hosts.TryGetValue(hostId, out host))
                {
                    processUtils.KillHost(host);
                    hosts.Remove(hostId);
                }

                if (hosts.Count == 0)
                    allowTerminationCountdownSequence.OnNext(true);
            }
        }

        /// <summary>
        /// Subscriptions are disposed first, which stops the timers and the queue sender before the
        /// host processes and sockets are torn down. A failure is logged as a warning and the
        /// object is still marked disposed, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            try
            {
                logger.Info("Disposing supervisor");
                subscriptions.Dispose();
                processUtils.KillAllHosts();
                poller.Stop();
                poller.Dispose();
                proxy.Stop();
                eavesdropper.Dispose();
                xpub.Dispose();
                xsub.Dispose();
                rpcRouter.Dispose();
                logger.Info("Supervisor successfully disposed");
            }
            catch (Exception e)
            {
                // ReSharper disable once LocalizableElement
                logger.Warning($"Supervisor disposal failed: {e.GetFlatMessage("\n")} at:\n{e.StackTrace}");
            }

            disposed = true;
        }
    }
}
