/*
 * Runs request-reply exchanges, one at a time, over a stream obtained from a provider. The message
 * is written, the device's echo of it is read back and skipped, and the bytes after the echo are
 * fed to a parser session until that session yields a result. A semaphore guards the stream and
 * the single active session, and a second query while one is running fails instead of waiting.
 * ConnectAsync must succeed before any query, and the echo step reuses the retry count and timeout
 * from a RetrierConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Dordetec.ControlPatterns.Primitives;
using Dordetec.Logging.Interfaces;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.ControllerHost
{
	public class StreamCommunicator : IQueryingCommunicator<byte[], byte, object>
	{
		/// <summary>
		/// Scratch buffer shared by echo reads and reply reads; its size bounds how many bytes can
		/// arrive before the echo is found.
		/// </summary>
		private readonly byte[] buffer;
		private readonly IStreamProvider provider;
		private readonly IParsingBuffer<byte> parsingBuffer;
		private readonly ILogger logger;
		private readonly RetrierConfig retrierConfig;

		private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
		private Stream stream;
		private IBufferParsingSession session;

		public StreamCommunicator(
			IStreamProvider provider,
			IParsingBuffer<byte> parsingBuffer,
			int readBufferSize,
			ILogger logger,
			RetrierConfig retrierConfig)
		{
			buffer = new byte[readBufferSize];
			this.provider = provider;
			this.parsingBuffer = parsingBuffer;
			this.logger = logger;
			this.retrierConfig = retrierConfig;
		}

		public async Task ConnectAsync(CancellationToken token)
		{
			using (await semaphore.LockAsync(token).ConfigureAwait(false))
			{
				if (stream != null) return;

				stream = await provider.AcquireAsync(token).ConfigureAwait(false);
				await Task.Delay(TimeSpan.FromSeconds(2), token).ConfigureAwait(false);
			}
		}

		public async Task DisconnectAsync(CancellationToken token)
		{
			using (await semaphore.LockAsync(token).ConfigureAwait(false))
			{
				stream?.Dispose();
				stream = null;
			}
		}

		public async Task<T> QueryAsync<T>(byte[] data, BufferParser<byte, T> parser, CancellationToken token)
		{
			IBufferParsingSession<T> session;
			using (await semaphore.LockAsync(token).ConfigureAwait(false))
			{
				if (stream == null)
				{
					throw new InvalidOperationException("Cannot operate while not connected");
				}

				// The exchange itself runs outside the lock, so this session check is what keeps
				// two queries from interleaving on the stream.
				if (this.session != null)
				{
					throw new InvalidOperationException("The communicator is busy");
				}

				session = parser(parsingBuffer);
				this.session = session;
			}

			var friendlyMessage = data.GetFriendlyAscii();
			try
			{
				T result;
				// Clearing before sending drops leftovers from earlier queries, and any bytes that
				// followed the echo are parsed right after it.
				parsingBuffer.Clear();
				await SendAndWaitForEchoWithRetryAsync(data, friendlyMessage, token).ConfigureAwait(false);
				session.ProcessNewData();
				if (session.HasResult)
				{
					result = session.Result;
				}
				else
				{
					// Leaves with a result, on cancellation, or with a read error; only a read
					// that timed out with no data yet is logged and repeated.
					while (true)
					{
						token.ThrowIfCancellationRequested();

						try
						{
							var read = stream.Read(buffer, 0, buffer.Length);
							logger.Verbose("Received: " + buffer.Take(read).GetFriendlyAscii());

							if (read > 0)
							{
								parsingBuffer.PushBack(buffer, 0, read);
								session.ProcessNewData();
							}
							else
							{
								session.ProcessEndOfData();
							}

							if (session.HasResult)
							{
								result = session.Result;
								break;
							}

							// An empty read is reported to the session as end of data first, so a
							// session that can finish there still returns its result.
							if (read == 0) throw new Exception("Reached the end of the stream");
						}
						catch (TimeoutException e)
						{
							logger.Verbose("Read failed: " + e.Message);
						}
					}
				}

				return result;
			}
			catch (Exception e)
			{
				logger.Error($"Querying {friendlyMessage} failed: {e.GetFlatFullInfo("\n")}");
				throw;
			}
			finally
			{
				// Do not pass the token here because we want it to run to completion even
				// if token is cancelled
				using (await semaphore.LockAsync(CancellationToken.None).ConfigureAwait(false))
				{
					if (this.session == session)
					{
						this.session = null;
					}

					session.Dispose();
				}
			}
		}

		private async Task SendAndWaitForEchoAsync(byte[] message, string friendlyMessage, IReadOnlyList<byte> pattern, CancellationToken token)
		{
			using (var localCts = new CancellationTokenSource(retrierConfig.Timeout))
			using (var combinedCts = CancellationTokenSource.CreateLinkedTokenSource(localCts.Token, token))
			{
				await stream.WriteAsync(message, 0, message.Length, combinedCts.Token).ConfigureAwait(false);
				await stream.FlushAsync(combinedCts.Token).ConfigureAwait(false);
				logger.Verbose("Sent: " + friendlyMessage);

				var totalRead = 0;
				do
				{
					combinedCts.Token.ThrowIfCancellationRequested();

					// Reads append after earlier ones so an echo split across reads is still
					// found; a full buffer with no match ends the attempt.
					var read = stream.Read(buffer, totalRead, buffer.Length - totalRead);
					logger.Verbose("Received: " + buffer.Slice(totalRead, read).GetFriendlyAscii());
					totalRead += read;

					var startIdx = TryFindInBuffer(pattern, totalRead);
					if (startIdx != null)
					{
						var endIdx = startIdx.Value + pattern.Count;
						// Bytes after the echo already belong to the reply, so they go into the
						// parsing buffer instead of being dropped.
						parsingBuffer.PushBack(buffer, endIdx, totalRead - endIdx);
						return;
					}
				} while (totalRead != buffer.Length);

				throw new Exception("Buffer full");
			}
		}

		private int? TryFindInBuffer(IReadOnlyList<byte> pattern, int totalRead)
		{
			// Tests every start from 0 to totalRead minus the pattern length; with a 3-byte
			// pattern and 5 bytes read, starts 0, 1 and 2 are tried.
			var lastIdx = totalRead - pattern.Count;
			var startIdx = 0;
			while (startIdx <= lastIdx)
			{
				if (!pattern.Where((patternByte, patternIdx) => buffer[startIdx + patternIdx] != patternByte).Any())
				{
					return startIdx;
				}

				startIdx++;
			}

			return null;
		}

		private async Task SendAndWaitForEchoWithRetryAsync(byte[] message, string textMessage, CancellationToken token)
		{
			var errors = new List<Exception>();
			// The expected echo is the message without its last two bytes, so for a 6-byte message
			// its first 4 bytes are searched for.
			var pattern = message.Take(message.Length - 2).ToList();

			// Each attempt resends the whole message under a fresh timeout, and all failure
			// messages go into the final exception.
			for (var @try = 1; @try <= retrierConfig.MaxTries; @try++)
			{
				try
				{
					await SendAndWaitForEchoAsync(message, textMessage, pattern, token).ConfigureAwait(false);
					return;
				}
				catch (Exception e) when (!token.IsCancellationRequested)
				{
					errors.Add(e);
					logger.Warning("Finding echo failed: " + e.Message);
				}
			}

			var errorText = string.Join("\n", errors.Select(e => e.Message));
			throw new Exception($"Could not get echo in {retrierConfig.MaxTries} tries. Errors:\n{errorText}");
		}
	}
}
