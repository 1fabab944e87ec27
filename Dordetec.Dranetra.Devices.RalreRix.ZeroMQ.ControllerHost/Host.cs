/*
 * Runs one process per device port that drives a single SteelDrive controller, over a serial port
 * or a mock, and exposes it through NetMQ. Start chooses the communicator from the port name and
 * builds the controller. It then connects a dealer socket for RPC and a publisher socket for
 * samples, starts the poller and subscribes the reply and sample streams. Only after that does it
 * connect the controller and report HostCreated. Each incoming command is deserialized from the
 * last frame and dispatched either to the handler table or to a controller property found by
 * reflection. Every outgoing message is sent under socketsMutex, so the pool threads and the
 * poller thread never use the sockets at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.ControlPatterns;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.Mocking;
using Dordetec.Dranetra.Devices.RalreRix.Protocol;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data.Commands;
using Dordetec.Dranetra.Devices.SerialCommunication;
using Dordetec.Logging;
using Dordetec.ControlPatterns.Primitives;
using Dordetec.Logging.Interfaces;
using Dranetra.Data;
using Dranetra.Devices;
using NetMQ;
using NetMQ.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.ControllerHost
{
	public class Host
	{
		/// <summary>
		/// One instance serves every thread: it deserializes commands and serializes replies and
		/// samples.
		/// </summary>
		private static readonly ISerializer serializer = new JsonSerializer();
		private static readonly ILogger logger = new Logger("Host");
		/// <summary>
		/// Maps each command name to a handler that takes the deserialized input and yields the
		/// reply payload, which is null for commands with no output.
		/// </summary>
		private readonly IReadOnlyDictionary<ExecutingCommandName, Func<object, Task<object>>> executingCommands;
		private string portName;
		/// <summary>
		/// Assigned in Start. The handler lambdas read this field when they run, not when they are
		/// created, so the constructor can build the table before a controller exists.
		/// </summary>
		private SteelDriveController controller;
		private bool isMock;
		/// <summary>
		/// Carries every message bound for the dealer socket. A Subject does not replay, so
		/// anything pushed before Start subscribes to it is dropped.
		/// </summary>
		private readonly Subject<NetMQMessage> rpcReplies = new Subject<NetMQMessage>();
		/// <summary>
		/// Guards both sockets: receives on the poller thread, and sends of replies and samples
		/// from task-pool threads.
		/// </summary>
		private readonly object socketsMutex = new object();
		/// <summary>
		/// Checked on entry to OnDealerReceived; while it is false, incoming RPC messages are
		/// ignored.
		/// </summary>
		private bool working = true;

		public Host()
		{
			// Numeric inputs go through Convert.ToInt32, and lengths go through ToLength as
			// microns. ImportSettings needs an input that is already an
			// IReadOnlyDictionary<string, string>, or the cast throws and the command replies with
			// an error.
			var plainHandlers = new Dictionary<ExecutingCommandName, Func<object, Task>>
			{
				{ExecutingCommandName.ActivateSafeState, _ => controller.ActivateSafeStateAsync()},
				{ExecutingCommandName.ResetSafeState, _ => controller.ResetSafeStateAsync()},
				{ExecutingCommandName.Stop, _ => controller.StopAsync()},
				{ExecutingCommandName.Reset, _ => controller.ResetAsync()},
				{ExecutingCommandName.MoveToSteps, steps => controller.MoveToAsync(Convert.ToInt32(steps))},
				{ExecutingCommandName.MoveToPosition, position => controller.MoveToAsync(ToLength(position))},
				{ExecutingCommandName.SetPosition, position => controller.SetPositionAsync(ToLength(position))},
				{ExecutingCommandName.SetSteps, steps => controller.SetPositionAsync(Convert.ToInt32(steps))},
				{ExecutingCommandName.SetStepLength, length => controller.SetStepLengthAsync(ToLength(length))},
				{ExecutingCommandName.AdjustPositionByLength, delta => controller.AdjustPositionAsync(ToLength(delta))},
				{ExecutingCommandName.AdjustPositionBySteps, delta => controller.AdjustPositionAsync(Convert.ToInt32(delta))},
				{ExecutingCommandName.SetLimitSteps, limit => controller.SetLimitAsync(Convert.ToInt32(limit))},
				{ExecutingCommandName.SetLimitPosition, limit => controller.SetLimitAsync(ToLength(limit))},
				{ExecutingCommandName.Zero, _ => controller.ZeroAsync()},
				{ExecutingCommandName.Disconnect, _ => controller.DisconnectAsync()},
				{ExecutingCommandName.ImportSettings, s => controller.ImportSettingsAsync((IReadOnlyDictionary<string, string>)s)}
			};
			// Gives the plain handlers the same Task<object> shape as the rest of the table.
			var commands = plainHandlers.ToDictionary(kvp => kvp.Key, kvp => WrapPlainExecutor(kvp.Value));
			// Added after wrapping because it is the only handler whose result becomes the reply
			// payload.
			commands[ExecutingCommandName.ExportSettings] = async _ => await controller.ExportSettingsAsync().ConfigureAwait(false);
			executingCommands = commands;
		}

		/// <summary>
		/// Awaits the action and then yields null, so SuccessResult carries no output. Exceptions
		/// from the action still reach the catch blocks in RunExecutingCommand.
		/// </summary>
		private static Func<object, Task<object>> WrapPlainExecutor(Func<object, Task> plainExecutor)
		{
			return async input =>
			{
				await plainExecutor.Invoke(input).ConfigureAwait(false);
				return null;
			};
		}

		/// <summary>
		/// Any convertible value is read as microns; for example, 250 or "250" becomes
		/// Length.FromMicrons(250.0).
		/// </summary>
		private static Length ToLength(object input)
		{
			return Length.FromMicrons(Convert.ToDouble(input));
		}

		public static void Main(string[] args)
		{
			// The first argument is the host id, from which the port is derived. Without arguments
			// the fallback id is used.
			var hostName = args.Length == 0 ? "HOST_NoPort" : args[0];

			LoggingUtils.ConfigureLogging(hostName);
			try
			{
				var app = new Host();
				app.Start(hostName);

				logger.Info("End of host process");
				// Reached only after Start returns, which happens only once its inner catch has
				// logged a failure, because success ends in an infinite sleep. Exceptions thrown
				// earlier in Start, such as during config loading, go to the catch below instead.
				Environment.Exit(0);
			}
			catch (Exception e)
			{
				logger.Error($"Host process failed: {e.GetFlatMessage("\n")}");
			}
		}

		private void Start(string hostName)
		{
			logger.Info("Starting host");
			portName = hostName.GetPortFromHostId();

			// A case-insensitive "virtual" prefix, for example "Virtual1", selects the mock
			// communicator and skips the serial and retrier configs.
			if (portName.StartsWith("virtual", StringComparison.InvariantCultureIgnoreCase))
			{
				logger.Info($"Mock resolved: {portName}");
				isMock = true;
			}
			else
			{
				logger.Info($"Port resolved: {portName}");
				isMock = false;
			}

			var controllerConfig = ConfigLoader.LoadFromDefaultConfig<SteelDriveControllerConfig>("steelDriveControllerConfig");
			var interProcessConfig = ConfigLoader.LoadFromDefaultConfig<InterProcessConfig>("interProcessConfig");

			IQueryingCommunicator<byte[], byte, IReply> communicator;

			if (isMock)
			{
				var mockConfig = ConfigLoader.LoadFromDefaultConfig<MockConfig>("mockConfig");
				communicator = new MockCommunicator(mockConfig, new Logger("Mock"));
			}
			else
			{
				var portConfig = ConfigLoader.LoadFromDefaultConfig<SerialPortConfig>("portConfig");
				var retrierConfig = ConfigLoader.LoadFromDefaultConfig<RetrierConfig>("retrierConfig");

				// The serial config from file is overridden with the port resolved from the host
				// id.
				portConfig.Name = portName;
				// The stream communicator reads the serial stream, and the Retrier wraps it; both
				// get the same retrierConfig.
				communicator = new Retrier(new StreamCommunicator(
							new SerialPortStreamProvider(new Logger("StreamProvider"), portConfig),
							new CircularBuffer<byte>(4, 2),
							1000,
							new Logger("Communicator"),
							retrierConfig),
					new Logger("Retrier"), retrierConfig);
			}

			controller = new SteelDriveController(controllerConfig, communicator, new Logger("Controller"));

			// The using blocks dispose in reverse order: poller first, then publisher, then
			// dealer.
			using (var dealer = new DealerSocket())
			using (var publisher = new PublisherSocket())
			using (var poller = new NetMQPoller { dealer })
			{
				try
				{
					var prefix = "tcp://127.0.0.1:";

					// Gives the dealer a fixed identity derived from the port, so the peer on the
					// RPC port can tell hosts apart and route replies.
					dealer.Options.Identity = portName.GetHostIdFromPort().GetBytes();
					// Both sockets connect, not bind, to local ports taken from the inter-process
					// config.
					dealer.Connect(prefix + interProcessConfig.RpcPort);
					publisher.Connect(prefix + interProcessConfig.ControllerSideSubscriptionPort);
					dealer.ReceiveReady += OnDealerReceived;

					// The poller runs on its own thread, so OnDealerReceived runs there, apart
					// from the thread that runs Start.
					poller.RunAsync();
					// Replies are sent from the task pool, so a slow send does not block the
					// thread that produced the reply.
					rpcReplies.ObserveOn(TaskPoolScheduler.Default).Subscribe(r =>
					{
						try
						{
							lock (socketsMutex)
								dealer.SendMultipartMessage(r);
						}
						catch (Exception e)
						{
							logger.Error($"Controller host on port {portName}: Sending RPC reply failed: {e.GetFlatMessage("\n")}");
						}
					});


					logger.Info("Getting samples");
					GetSamples().ObserveOn(TaskPoolScheduler.Default).Subscribe(
						sample =>
					    {
							try
							{
								// The topic is the host id, a slash and the sample name, for
								// example "<hostId>/Position", so subscribers can filter per
								// device and per value.
								var topic = $"{portName.GetHostIdFromPort()}/{sample.Name}";
								var sampleSerialized = serializer.Serialize(sample);
								var message = new MessageBuilder().Add(topic).Add(sampleSerialized).GetMessage();
								lock (socketsMutex)
									publisher.SendMultipartMessage(message);
							}
							catch (Exception e)
							{
								logger.Error($"Controller host on port {portName}: Sending property update failed: {e.GetFlatMessage("\n")}");
							}
					    }, 
						e =>
					    {
							// An error terminates the merged sequence, and after it no more
							// samples are published.
							logger.Critical($"Sample sequences crashed: {e.GetFlatFullInfo("\n")}");
					    });

					logger.Info($"Host on {portName} started");

					try
					{
						// Blocks until connected. It runs after both subscriptions exist, so the
						// HostCreated reply below is not lost.
						controller.ConnectAsync().GetAwaiter().GetResult();
						logger.Info($"Controller on {portName} connected");
						// A single-frame message carrying success; it has no envelope because no
						// request is being answered.
						rpcReplies.OnNext(new MessageBuilder().Add(serializer.Serialize(new HostCreated(true))).GetMessage());
					}
					catch (Exception e)
					{
						logger.Critical("Connect failed. Attempting to send a reply via MQ.");
						rpcReplies.OnNext(new MessageBuilder().Add(serializer.Serialize(new HostCreated(false, e.Message))).GetMessage());
						logger.Verbose($"Waiting 1000 ms");
						// Gives the task-pool subscriber time to send the failure reply before the
						// rethrow disposes the sockets.
						Thread.Sleep(1000);
						logger.Verbose("Rethrowing");
						throw;
					}

					// Parks this thread; all further work happens on the poller and task-pool
					// threads.
					Thread.Sleep(Timeout.Infinite);
					logger.Info($"Exiting host");
				}
				catch (Exception e)
				{
					logger.Error($"CH failed: {e.GetFlatFullInfo("\n")}");
				}
			}
			// Passes false so NetMQ cleanup does not block waiting for pending sends.
			NetMQConfig.Cleanup(false);
		}

		private void OnDealerReceived(object sender, NetMQSocketEventArgs eventArgs)
		{
			if (!working)
				return;

			var socket = eventArgs.Socket;

			try
			{
				logger.Info("CH  receiving...");
				NetMQMessage message;
				// HasIn and the receive share the lock with sends, because the dealer is also
				// written from pool threads.
				lock (socketsMutex)
				{
					if (!socket.HasIn)
					{
						logger.Info("CH: No more messages in the RPC dealer. Exiting.");
						return;
					}
					// The 4 is NetMQ's expected frame count, an allocation hint and not a limit.
					message = socket.ReceiveMultipartMessage(4);
				}
				logger.Info("CH received");
				int frameCount = message.FrameCount;
				// The last frame holds the command. The frames before it are the routing envelope,
				// which SendCommandResult copies into the reply.
				var command = serializer.Deserialize<ZmqCommand>(message[frameCount - 1].Buffer);

				if (command is ExecutingCommand executingCommand)
				{
					// Returns at once because the handler runs on the pool. Setter commands, by
					// contrast, block the poller thread until they finish.
					RunExecutingCommand(executingCommand, message);
					return;
				}

				if (command is IFocuserVariableSetterCommand setterCommand)
				{
					logger.Info($"Running setter command for {setterCommand.Name}");
					RunSetterCommand(setterCommand, message);
					return;
				}

				// No reply is sent for an unknown command type.
				logger.Error($"Unsupported command: {command.Id} {command}");
			}
			catch (Exception e)
			{
				logger.Error($"CH: RPC processing failed: {e.GetFlatMessage("\n")}");
			}
		}

		private void RunSetterCommand(IFocuserVariableSetterCommand setterCommand, NetMQMessage message)
		{
			CommandResult result;
			try
			{
				// Looks up the property on the interface by its exact name, for example "Pwm"
				// resolves to controller.Pwm. A missing property or a value that is not an
				// IFocuserVariable leads to the throw below and an ErrorResult.
				var property = typeof(ISteelDriveController).GetProperty(setterCommand.Name);
				var focuserVariable = property?.GetValue(controller) as IFocuserVariable;
				if (focuserVariable != null)
				{
					logger.Verbose($"SetterCommand: name: {setterCommand.Name}, valueType: {setterCommand.Value?.GetType()}, value: {setterCommand.Value}");
					// Blocks until the controller applies the value, which holds up further
					// receives on the poller thread.
					focuserVariable.SetAsync(setterCommand.Value).GetAwaiter().GetResult();
					result = new SuccessResult(setterCommand.Id, null);
				}
				else
				{
					throw new Exception($"The controller does not have a variable named {setterCommand.Name}.");
				}
			}
			catch (Exception e)
			{
				logger.Error($"SetterCommand {setterCommand.Name} failed: {e.GetFlatFullInfo("\n")}");
				result = new ErrorResult(setterCommand.Id, e.Message);
			}

			SendCommandResult(message, result);
		}

		private void RunExecutingCommand(ExecutingCommand command, NetMQMessage message)
		{
			_ = Task.Run(async () =>
			{
				CommandResult result;
				try
				{
					// An unknown command name throws KeyNotFoundException from the indexer, and
					// the command replies with an ErrorResult.
					var output = await executingCommands[command.Name].Invoke(command.Input).ConfigureAwait(false);
					result = new SuccessResult(command.Id, output);
				}
				catch (OccurrenceException e) when (e.Occurrence is IOverriddenOccurrence overridden)
				{
					// An overridden occurrence is reported as OverriddenResult with the previous
					// and current occurrences as strings, not as an error; either one may be null.
					var previous = (overridden as IPreviousOverriddenOccurrence)?.Previous;
					result = new OverriddenResult(command.Id, previous?.ToString(), overridden.Current?.ToString());
				}
				catch (Exception e)
				{
					logger.Error($"ExecutingCommand {command.Name} failed: {e.GetFlatFullInfo("\n")}");
					result = new ErrorResult(command.Id, e.Message);
				}

				SendCommandResult(message, result);
			});
		}

		/// <summary>
		/// The reply is the request's frames without its last one, followed by the serialized
		/// result. Keeping the envelope lets the peer match the reply to its sender.
		/// </summary>
		private void SendCommandResult(NetMQMessage message, CommandResult result)
		{
			var serializedResult = serializer.Serialize(result);
			var messageResult = new MessageBuilder()
				.Add(message.Take(message.FrameCount - 1))
				.Add(serializedResult)
				.GetMessage();
			rpcReplies.OnNext(messageResult);
		}

		private IObservable<DataSample> GetSamples()
		{
			// A local copy typed as the interface, so every sequence below is read from the same
			// instance.
			ISteelDriveController controller = this.controller;
			// Connection state is re-emitted every 5 seconds through Refresh, so subscribers get
			// it even when it does not change.
			var connectionStateRefreshPeriod = TimeSpan.FromSeconds(5);
			// Merges every controller sequence into one stream of DataSample, each tagged with its
			// SampleName. A slow or silent sequence does not hold back the others, and movement
			// logs are converted to DTOs before they are serialized.
			return Observable.Merge(
				controller.PositionSequence                     .Select(v => new DataSample(SampleName.Position, v)),
				controller.MotorStepsSequence                   .Select(v => new DataSample(SampleName.MotorSteps, v)),
				controller.TargetMotorStepsSequence             .Select(v => new DataSample(SampleName.TargetMotorPosition, v)),
				controller.TargetPositionSequence               .Select(v => new DataSample(SampleName.TargetPosition, v)),
				controller.StepLengthSequence                   .Select(v => new DataSample(SampleName.StepLength, v)),
				controller.MovingSequence                       .Select(v => new DataSample(SampleName.Moving, v)),
				controller.LimitStepsSequence                   .Select(v => new DataSample(SampleName.LimitSteps, v)),
				controller.LimitPositionSequence                .Select(v => new DataSample(SampleName.LimitPosition, v)),
				controller.FirstTemperatureSensorSequence       .Select(v => new DataSample(SampleName.FirstTemperatureSensor, v)),
				controller.SecondTemperatureSensorSequence      .Select(v => new DataSample(SampleName.SecondTemperatureSensor, v)),
				controller.AverageTemperatureSequence           .Select(v => new DataSample(SampleName.AverageTemperature, v)),
				controller.Notifications                        .Select(v => new DataSample(SampleName.Notification, v)),
				controller.Heartbeats                           .Select(v => new DataSample(SampleName.Heartbeats, v)),
				controller.IsInSafeStateSequence                .Select(v => new DataSample(SampleName.InSafeState, v)),
				controller.ConnectionStateSequence.Refresh(connectionStateRefreshPeriod).Select(v => new DataSample(SampleName.ConnectionState, v)),
				controller.IlluminationLevel.ValueSequence      .Select(v => new DataSample(SampleName.IlluminationLevel, v)),
				controller.TemperatureCompensationSource.ValueSequence       .Select(v => new DataSample(SampleName.TemperatureCompensationSource, v)),
				controller.TemperatureCompensationEnabled.ValueSequence      .Select(v => new DataSample(SampleName.TemperatureCompensationEnabled, v)),
				controller.TemperatureCompensationPaused.ValueSequence       .Select(v => new DataSample(SampleName.TemperatureCompensationPaused, v)),
				controller.TemperatureCompensationPeriod.ValueSequence       .Select(v => new DataSample(SampleName.TemperatureCompensationPeriod, v)),
				controller.TemperatureCompensationFactor.ValueSequence       .Select(v => new DataSample(SampleName.TemperatureCompensationFactor, v)),
				controller.TemperatureCompensationDelta.ValueSequence        .Select(v => new DataSample(SampleName.TemperatureCompensationDelta, v)),
				controller.Name.ValueSequence                   .Select(v => new DataSample(SampleName.Name, v)),
				controller.UseEndstop.ValueSequence             .Select(v => new DataSample(SampleName.UseEndstop, v)),
				controller.FirstSensorOffset.ValueSequence      .Select(v => new DataSample(SampleName.FirstSensorOffset, v)),
				controller.SecondSensorOffset.ValueSequence     .Select(v => new DataSample(SampleName.SecondSensorOffset, v)),
				controller.PidSource.ValueSequence              .Select(v => new DataSample(SampleName.PidSource, v)),
				controller.PidEnabled.ValueSequence             .Select(v => new DataSample(SampleName.PidEnabled, v)),
				controller.PidTarget.ValueSequence              .Select(v => new DataSample(SampleName.PidTarget, v)),
				controller.Pwm.ValueSequence                    .Select(v => new DataSample(SampleName.Pwm, v)),
				controller.MoveCurrent.ValueSequence            .Select(v => new DataSample(SampleName.MoveCurrent, v)),
				controller.HoldCurrent.ValueSequence            .Select(v => new DataSample(SampleName.HoldCurrent, v)),
				controller.Rcx.ValueSequence                    .Select(v => new DataSample(SampleName.Rcx, v)),
				controller.Microstepping.ValueSequence          .Select(v => new DataSample(SampleName.Microstepping, v)),
				controller.JogSteps.ValueSequence               .Select(v => new DataSample(SampleName.JogSteps, v)),
				controller.SingleSteps.ValueSequence            .Select(v => new DataSample(SampleName.SingleSteps, v)),
				controller.Focus.ValueSequence                  .Select(v => new DataSample(SampleName.Focus, v)),
				controller.UpDownKeysFlipped.ValueSequence      .Select(v => new DataSample(SampleName.UpDownKeysFlipped, v)),
				controller.AmbientSensor.ValueSequence          .Select(v => new DataSample(SampleName.AmbientSensor, v)),
				controller.AutoDewEnabled.ValueSequence         .Select(v => new DataSample(SampleName.AutoDewEnabled, v)),
				controller.PidDewOffset.ValueSequence           .Select(v => new DataSample(SampleName.PidDewOffset, v)),
				controller.MovementLogsSequence                 .Select(v => new DataSample(SampleName.MovementLogs, MovementLogDto.FromLog(v)))
				);
		}
	}
}
