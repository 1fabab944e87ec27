/*
 * Emulates the device's serial line in memory. Each query is decoded as text and matched against
 * the framed request format. Its body is dispatched to an Engine that holds the simulated device,
 * and a framed reply is pushed into a buffer that the caller's parser reads back. Queries share
 * one buffer and are serialized by locking it. The checksum setting toggled by CRC_ENABLE and
 * CRC_DISABLE persists across queries.
 */
using Dordetec.Dranetra.Devices.RalreRix.Protocol;
using Dordetec.Dranetra.Devices.SerialCommunication;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Dordetec.Functional;
using Dordetec.Logging.Interfaces;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Dordetec.Dranetra.Devices.RalreRix.Mocking
{
	/// <summary>
	/// The mock communicator.
	/// </summary>
	public class MockCommunicator : IQueryingCommunicator<Byte[], Byte, IReply>
	{
		/// <summary>
		/// Accepts "$BS " followed by a body free of '*', '$', CR and LF, then an optional '*' with
		/// one or two hex digits or X characters, then any trailing CR/LF; only the body is
		/// captured.
		/// </summary>
		private static readonly Regex fullFramePattern = new Regex(@"^\$BS (?<body>[^*\r\n$]+)(?:\*[X\dA-Fa-f]{1,2})?[\r\n]*$", RegexOptions.Compiled);
		private static readonly Regex goPattern = new Regex(@"^GO (?<position>-?\d+)$", RegexOptions.Compiled);
		/// <summary>
		/// The greedy name group captures up to the last colon, so "SET A:B:C" sets name "A:B" to
		/// "C"; the value may be empty.
		/// </summary>
		private static readonly Regex setterPattern = new Regex(@"^SET (?<name>.+):(?<value>.*)$", RegexOptions.Compiled);
		private static readonly Regex getterPattern = new Regex(@"^GET (?<name>.+)$", RegexOptions.Compiled);

		private readonly IParsingBuffer<Byte> buffer = new CircularBuffer<Byte>(100, 2);
		private readonly Engine engine;
		private readonly ILogger logger;
		private Boolean useCrc = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="MockCommunicator"/> class.
		/// </summary>
		/// <param name="config">
		/// The configuration.
		/// </param>
		/// <param name="logger">
		/// The logger used by this communicator.
		/// </param>
		public MockCommunicator(MockConfig config, ILogger logger)
		{
			this.logger = logger;
			engine = new Engine(config, logger);
		}

		public Task<T> QueryAsync<T>(Byte[] data, BufferParser<Byte, T> parser, CancellationToken token) where T : IReply =>
			Task.Run(() =>
			{
				try
				{
					var text = ParsingSession.Encoding.GetString(data);
					logger.Verbose($"Received {text.Trim(new[] { '\r', '\n' })}");
					if (fullFramePattern.TryMatchGroup(text, "body").TryGetValue(out var body))
						lock (buffer)
						{
							// The buffer is emptied first so the parser sees only this reply and
							// no leftovers from an earlier query.
							buffer.Clear();
							using (var session = parser(buffer))
							{
								var reply = Process(body);
								// The checksum is the fixed text "*XX", not a computed value; the
								// frame pattern accepts it because it allows X.
								var checksumSuffix = useCrc ? "*XX" : String.Empty;
								var answer = $"$BS {reply}{checksumSuffix}\r\n";
								logger.Verbose($"Sending {answer.TrimEnd()}");
								var answerBytes = ParsingSession.Encoding.GetBytes(answer);
								buffer.PushBack(answerBytes);
								// The whole reply is pushed before parsing, and end of data is
								// then signaled, so a parser that still has no result fails with
								// the reply bytes in the message.
								session.ProcessNewData();
								session.ProcessEndOfData();
								return session.HasResult
									? session.Result
									: throw new Exception($"Reply parsing failed: {answerBytes.GetFriendlyAscii()}");
							}
						}
					throw new Exception("Could not parse message.");
				}
				catch (Exception e) when (new DeviceErrorReply(e.Message) is T reply)
				{
					// Every failure, including unknown commands and bad values, is returned as a
					// device error reply where the caller's reply type admits one; otherwise the
					// task faults with the failure itself.
					return reply;
				}
			}, token);

		private String Process(String body)
		{
			// Exact commands and patterns are tested in this order, so "GET MOVEMENTS" is answered
			// with the logs before the generic GET pattern could read it as a value name.
			if (body.Equals("INFO", Engine.StringComparison))
			{
				var result = engine.GetInfo();
				return FormattableString.Invariant($"STATUS NAME:{result.Name};POS:{result.Position};STATE:{result.State.ToProtocolRepresentation()};LIMIT:{result.Limit}");
			}
			else if (body.Equals("SUMMARY", Engine.StringComparison))
			{
				var formatted = engine.GetFormattedSummary();
				return "STATUS " + formatted;
			}
			else if (body.Equals("GET MOVEMENTS", Engine.StringComparison))
			{
				var logs = engine.GetLogs();
				return "STATUS MOVEMENTS:" + logs;
			}
			else if (getterPattern.TryMatchGroup(body, "name").TryGetValue(out var name))
			{
				var value = engine.UpdateAndGetValue(name);
				return FormattableString.Invariant($"STATUS {name}:{value}");
			}
			else if (goPattern.TryMatchGroup(body, "position").Bind(TryParseInt).TryGetValue(out var target))
			{
				// Reached only when the number fits an Int32; "GO 99999999999" fails to parse,
				// matches nothing later and ends as an unknown command.
				engine.MoveTo(target);
				return "OK";
			}
			else if (body.Equals("STOP", Engine.StringComparison))
			{
				engine.Stop();
				return "OK";
			}
			else if (body.Equals("ZEROING", Engine.StringComparison))
			{
				engine.Zero();
				return "OK";
			}
			else if (setterPattern.TryMatchGroups(body, "name", "value").TryGetValue(out var nav))
			{
				engine.SetValue(nav.Item1, nav.Item2);
				return "OK";
			}
			else if (body.Equals("CRC_ENABLE", Engine.StringComparison))
			{
				useCrc = true;
				return "OK";
			}
			else if (body.Equals("CRC_DISABLE", Engine.StringComparison))
			{
				useCrc = false;
				return "OK";
			}
			else if (body.Equals("RESET", Engine.StringComparison))
			{
				engine.Reset();
				return "OK";
			}
			else
				throw new Exception($"Unknown command: {body}.");
		}

		/// <summary>
		/// There is nothing to open or close, so both calls complete immediately.
		/// </summary>
		public Task ConnectAsync(CancellationToken token) => Task.CompletedTask;
		public Task DisconnectAsync(CancellationToken token) => Task.CompletedTask;

		private static Option<Int32> TryParseInt(String text) => Dordetec.Functional.Parsing.TryParseInt32(text, NumberStyles.Integer, Engine.Culture);
	}
}
