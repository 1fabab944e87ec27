/*
 * Connects one object to a local ZeroMQ service. Commands go out on a dealer socket and their
 * results come back on it, while data samples for this object arrive on a subscriber socket. One
 * poller thread raises both receive handlers, which deserialize the payload frame and push it into
 * a subject. SendCommandAwaitReplyAsync matches a result to its command by id, and DataSamples
 * exposes the sample stream. BootUpServer can bring the Windows service up first, and Dispose
 * stops the poller before it closes the sockets.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NetMQ;
using NetMQ.Sockets;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data.Commands;
using Dordetec.Dranetra.Devices.ControlPatterns;
using Dordetec.Logging.Interfaces;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Client
{
	public class ZeroMQObject : IDisposable
	{

		private static readonly ISerializer serializer = new JsonSerializer();
		private readonly InterProcessConfig config;
		internal const string serviceName = "Dordetec.Dranetra.Devices.BaaderSteelDrive.ZeroMQ.Supervisor";
		private readonly DealerSocket dealerSocket;
		private readonly SubscriberSocket subSocket;
		private readonly NetMQPoller poller;
		private readonly string objectId;
		private readonly ILogger logger;
		private bool disposed;
		private readonly object dealerLock = new object();
		private readonly object subscriberLock = new object();
		/// <summary>
		/// Every result read from the dealer socket goes through this subject, and each pending
		/// command filters it by its own id.
		/// </summary>
		private readonly Subject<CommandResult> results = new Subject<CommandResult>();
		private readonly Subject<IDataSample> dataSamples = new Subject<IDataSample>();

		public ZeroMQObject(string objectId, ILogger logger, InterProcessConfig config)
		{
			this.objectId = objectId;
			this.logger = logger;
			this.config = config;
			dealerSocket = new DealerSocket();
			subSocket = new SubscriberSocket();
			dealerSocket.ReceiveReady += CommandResultReceived;
			subSocket.ReceiveReady += UpdateReceived;
			var subUri = $"tcp://127.0.0.1:{config.ClientSideSubscriptionPort}";
			var rpcUri = $"tcp://127.0.0.1:{config.RpcPort}";
			// Because both sockets are in the poller, their ReceiveReady handlers run on the
			// poller's thread rather than the caller's.
			poller = new NetMQPoller { dealerSocket, subSocket };
			dealerSocket.Connect(rpcUri);
			subSocket.Connect(subUri);
			// Subscriptions match by prefix, so the trailing slash matters: with objectId "7", a
			// topic "7/temp" matches but "71/temp" does not.
			subSocket.Subscribe(Encoding.UTF8.GetBytes(objectId + "/"));
			// The poller runs on a background thread, so it does not keep the process alive.
			poller.RunAsync("ZeroMQObject", true);
		}

		public void BootUpServer()
		{
			if (!config.BootUpServer)
			{
				logger.Info("Skipping service boot-up due to the config.");
				return;
			}
			using var sc = new System.ServiceProcess.ServiceController(serviceName);
			var status = sc.Status;
			logger.Info($"Service status: {status}");
			// Stopped is started and Paused is continued, and both then wait for Running.
			// StopPending first waits for Stopped and then takes the Stopped path. Any other
			// state, such as PausePending, throws.
			switch (status)
			{
				case System.ServiceProcess.ServiceControllerStatus.Stopped:
					sc.Start();
					goto case System.ServiceProcess.ServiceControllerStatus.StartPending;
				case System.ServiceProcess.ServiceControllerStatus.Paused:
					sc.Continue();
					goto case System.ServiceProcess.ServiceControllerStatus.StartPending;
				case System.ServiceProcess.ServiceControllerStatus.StopPending:
					// A service that is still stopping is started once it has stopped.
					sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, config.ServiceStartTimeout);
					goto case System.ServiceProcess.ServiceControllerStatus.Stopped;
				case System.ServiceProcess.ServiceControllerStatus.StartPending:
				case System.ServiceProcess.ServiceControllerStatus.Running:
					try
					{
						sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, config.ServiceStartTimeout);
						logger.Info("Service started");
					}
					catch (System.ServiceProcess.TimeoutException)
					{
						// The service controller's timeout is rethrown as System.TimeoutException
						// with the configured span in the message.
						throw new TimeoutException($"Service Dordetec.Dranetra.Devices.BaaderSteelDrive.ZeroMQ.Supervisor" +
							$" did not start in specified timespan: {config.ServiceStartTimeout}");
					}
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public async Task<SuccessResult> SendCommandAwaitReplyAsync(ZmqCommand command)
		{
			var timeout = command.Timeout;
			try
			{
				using (var cancelSource = new CancellationTokenSource(timeout))
				{
					// The subject does not replay, so the wait is set up before sending; a reply
					// that arrived before subscribing would be lost. Results for other commands
					// are skipped, and the token cancels the wait once the command's timeout
					// elapses.
					var resultTask = results
						.FirstAsync(r => r.ReferenceId == command.Id)
						.ObserveOn(System.Reactive.Concurrency.TaskPoolScheduler.Default)
						.ToTask(cancelSource.Token);
					// The first frame carries objectId and the second carries the serialized
					// command.
					var message = new MessageBuilder()
						.Add(objectId)
						.Add(serializer.Serialize(command))
						.GetMessage();
					logger.Info($"Sending {command} {command.Id}");
					lock (dealerLock)
					{
						dealerSocket.SendMultipartMessage(message);
					}
					var result = await resultTask.ConfigureAwait(false);
					// Only SuccessResult is returned. Overridden, error and unknown results become
					// exceptions, and these pass through the OperationCanceledException catch
					// unchanged.
					switch (result)
					{
						case SuccessResult success:
							return success;
						case OverriddenResult overridden:
							if (overridden.Previous != null)
								throw new OccurrenceException(new PreviousOverriddenOccurrence<string>(overridden.Previous, overridden.Current));
							throw new OccurrenceException(new OverriddenOccurrence<string>(overridden.Current));
						case ErrorResult error:
							throw new Exception("Client error: " + error.Message);
						default:
							throw new Exception($"Unexpected result type: {result.GetType()}");
					}
				}
			}
			catch (OperationCanceledException)
			{
				// The exception is only reached when the token fires before a matching result
				// arrives.
				throw new Exception($"Command {command} timed out ({timeout})");
			}
		}

		public IObservable<IDataSample> DataSamples => dataSamples.AsObservable();

		private void UpdateReceived(object sender, NetMQSocketEventArgs e)
		{
			try
			{
				NetMQMessage message;
				lock (subscriberLock)
				{
					// Frame 0 holds the topic prefix and frame 1 holds the serialized sample.
					message = e.Socket.ReceiveMultipartMessage(4);
				}
				var bytes = message[1].ToByteArray();
				logger.Verbose("Received raw update: " + Encoding.UTF8.GetString(bytes));
				var update = serializer.Deserialize<IDataSample>(bytes);
				dataSamples.OnNext(update);
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed, so one bad message does not stop the poller
				// thread.
				logger.Error("Update received failed: " + ex.GetFlatFullInfo());
			}
		}

		private void CommandResultReceived(object sender, NetMQSocketEventArgs e)
		{
			try
			{
				NetMQMessage message;
				lock (dealerLock)
				{
					message = dealerSocket.ReceiveMultipartMessage(4);
				}
				// Only frame 0 is read here. If a reply cannot be deserialized, it is only logged,
				// and its command later times out.
				var result = serializer.Deserialize<CommandResult>(message[0].ToByteArray());
				logger.Verbose($"Client received result: {result}");
				results.OnNext(result);
			}
			catch (Exception ex)
			{
				logger.Error("CommandResultReceived: " + ex.GetFlatFullInfo());
			}
		}

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed) return;
			if (disposing)
			{
				// The poller is stopped first so that no handler touches a socket after the socket
				// is disposed.
				poller.Stop();
				poller.Dispose();
				subSocket.Dispose();
				lock (dealerLock)
				{
					dealerSocket.Dispose();
				}
				dataSamples.Dispose();
			}
			// When called from the finalizer, only this flag is set; managed sockets are not
			// touched there.
			disposed = true;
		}

		~ZeroMQObject()
		{
			Dispose(false);
		}
		#endregion
	}
}
