/*
 * Wraps another querying communicator and repeats a failed query, giving each attempt its own
 * timeout from a configuration section; connect and disconnect pass straight through. A query runs
 * once and then up to MaxTries minus one more times, with every failure logged. Once all attempts
 * fail, the exception from the first attempt is rethrown. Cancellation of the caller's token stops
 * the process at once, because the exception filters only catch while that token is not cancelled.
 */
using System;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Dordetec.Logging.Interfaces;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.ControllerHost
{
	public class Retrier : IQueryingCommunicator<byte[], byte, object>
	{
		private readonly IQueryingCommunicator<byte[], byte, object> communicator;
		private readonly RetrierConfig config;
		private readonly ILogger logger;

		private readonly int maxRetries;

		public Retrier(IQueryingCommunicator<byte[], byte, object> communicator, ILogger logger, RetrierConfig config)
		{
			this.communicator = communicator;
			this.logger = logger;
			this.config = config;
			// MaxTries counts the first attempt, so 3 gives 2 retries, and zero or a negative
			// value gives none.
			maxRetries = Math.Max(config.MaxTries - 1, 0);
		}

		public async Task<T> QueryAsync<T>(byte[] data, BufferParser<byte, T> parser, CancellationToken token)
		{
			async Task<T> Try()
			{
				// The inner source cancels after config.Timeout, and linking it with the caller's
				// token lets either one end this attempt.
				using (var innerCts = new CancellationTokenSource(config.Timeout))
				using (var combinedCts = CancellationTokenSource.CreateLinkedTokenSource(innerCts.Token, token))
				{
					return await communicator.QueryAsync(data, parser, combinedCts.Token).ConfigureAwait(false);
				}
			}

			try
			{
				return await Try().ConfigureAwait(false);
			}
			catch (Exception e) when (!token.IsCancellationRequested)
			{
				logger.Warning($"First attempt failed: {e.GetFlatFullInfo("\n")}");
				for (var retry = 0; retry < maxRetries; retry++)
				{
					try
					{
						logger.Verbose($"Retrying");
						return await Try().ConfigureAwait(false);
					}
					catch (Exception retryException) when (!token.IsCancellationRequested)
					{
						logger.Warning($"Retry {retry + 1}/{maxRetries} failed: {retryException.GetFlatFullInfo("\n")}");
					}
				}

				logger.Warning($"Reached max retries limit. Rethrowing.");
				throw;
			}
		}

		public Task ConnectAsync(CancellationToken token) => communicator.ConnectAsync(token);

		public Task DisconnectAsync(CancellationToken token) => communicator.DisconnectAsync(token);
	}

	public class RetrierConfig : ConfigurationSection
	{
		public const string SectionName = "retrierConfig";

		[ConfigurationProperty("maxTries", DefaultValue = 3)]
		public int MaxTries
		{
			get => (int)this["maxTries"];
			set => this["maxTries"] = value;
		}

		[ConfigurationProperty("timeout", DefaultValue = "00:00:01")]
		public TimeSpan Timeout
		{
			get => (TimeSpan)this["timeout"];
			set => this["timeout"] = value;
		}
	}
}
