/*
 * Sends a byte request over a serial port and returns the reply that a caller-supplied parser
 * builds from the bytes that arrive afterwards. WriteAwaitReplyAsync starts a parsing session over
 * the shared incoming queue. The port's DataReceived handler fills that queue and publishes each
 * finished result on a success subject, while port errors go to a failure subject and timer ticks
 * form a timeout stream. A pending call waits for the first of these, and the bucket decides how
 * many timeouts it tolerates. Connect opens the port before requests are written, and portLock
 * serializes the port, session and queue between the handler and callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Threading;
using System.Timers;

using Dordetec.Dranetra.Devices.ControlPatterns;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Dordetec.Logging.Interfaces;
using System.IO.Ports;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
	public class SerialCommunicator<TRec> : ICommunicator<byte[], TRec>, IDisposable
		where TRec : class
	{
		private readonly ISerialPort serialPort;
		private readonly int requiredCooldown;
		private readonly ILogger logger;

		/// <summary>
		/// Guards serialPort, Session and incomingQueue, and is taken by the receive handler,
		/// Connect, Disconnect and the setup part of WriteAwaitReplyAsync.
		/// </summary>
		private object portLock;
		/// <summary>
		/// Holds one Read, so its length (config.BufferSize) caps how many bytes a single
		/// DataReceived event moves into the queue.
		/// </summary>
		private readonly byte[] buffer;

		/// <summary>
		/// Each new session is handed this same queue as it stands, and DataReceivedHandler appends
		/// to it.
		/// </summary>
		private readonly Queue<byte> incomingQueue = new Queue<byte>();
		
		private IParsingSession<TRec> session;

		private System.Timers.Timer timer;
		private IBucket bucket;

		private Subject<TRec> successes;
		private Subject<Exception> failures;
		private IObservable<ElapsedEventArgs> timeouts;

		private bool isConnected;
		private bool disposed;

		public int RequiredCooldown
		{
			get
			{
				return requiredCooldown;
			}
		}

		private IParsingSession<TRec> Session
		{
			get
			{
				return session;
			}
			// Replacing the session disposes the old one first, so assigning null both ends and
			// frees the current session.
			set
			{
				if (session != null)
				{
					session.Dispose();
				}
				session = value;
			}
		}

		public SerialCommunicator(ISerialPort serialPort, SerialCommunicatorConfig config, ILogger logger)
		{
			this.serialPort = serialPort;
			this.logger = logger;

			this.serialPort.Encoding = System.Text.Encoding.ASCII;
			// A threshold of 1 raises DataReceived as soon as any byte is available, so the parser
			// is fed chunk by chunk.
			this.serialPort.ReceivedBytesThreshold = 1;

			this.serialPort.DataReceived += DataReceivedHandler;
			this.serialPort.ErrorReceived += ErrorReceivedHandler;

			this.requiredCooldown = config.Cooldown;

			this.portLock = new object();
			this.buffer = new byte[config.BufferSize];				

			// With AutoReset the timer fires every QueryTimeout while enabled, giving a pending
			// call one timeout event per interval.
			this.timer = new System.Timers.Timer(config.QueryTimeout) { AutoReset = true };
			this.bucket = new SlimBucket(config.BucketMaxDrops, config.BucketDropPeriod, true);

			this.successes = new Subject<TRec>();
			this.failures = new Subject<Exception>();
			// Elapsed events are delivered on the task pool rather than on the port's event
			// thread.
			this.timeouts = Observable.FromEventPattern<ElapsedEventHandler, ElapsedEventArgs>(h => timer.Elapsed += h, t => timer.Elapsed -= t, TaskPoolScheduler.Default).Select(e => e.EventArgs);

			this.isConnected = false;
		}

		/// <summary>
		/// When no call is waiting, nothing is subscribed to failures, and the error is dropped.
		/// </summary>
		private void ErrorReceivedHandler(object sender, SerialErrorReceivedEventArgs e)
		{
			if (e != null)
			{
				failures.OnNext(new Exception (string.Format("Serial port error occured: {0}", e.EventType)));
			}
			else
			{
				failures.OnNext(new Exception("Serial port error occured."));
			}
		}

		private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
		{		
			lock (portLock)
			{		
				// Without a session no read is made, so bytes stay in the port's input buffer
				// until the next request discards them.
				if (Session != null)
				{
					var received = serialPort.Read(buffer, 0, buffer.Length);
					logger.Verbose(string.Format("{0} received: {1}", serialPort.PortName, buffer.Take(received).GetFriendlyAscii()));
					for (var i = 0; i < received; i++)
					{
						incomingQueue.Enqueue(buffer[i]);
					}
					Session.ParseChunk();
					if (Session.IsParsingCompleted)
					{
						// The result is taken before Session is cleared because the setter
						// disposes the session.
						var result = Session.Result;
						Session = null;
						successes.OnNext(result);
					}
				}
			}			
		}		

		public void Connect()
		{
			lock (portLock)
			{
				// Calling Connect while connected does nothing. Otherwise the bucket is reset and
				// stale bytes in both port buffers are dropped.
				if (isConnected)
				{
					return;
				}
				bucket.Reset();
				if (!serialPort.IsOpen)
				{
					serialPort.Open();
				}
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();
				isConnected = true;
			}
		}

		public void Disconnect()
		{
			lock (portLock)
			{
				if (!isConnected)
				{
					return;
				}

				if (serialPort.IsOpen)
				{
					serialPort.Close();
				}
				
				isConnected = false;
			}
		}

		public Task<TRec> WriteAwaitReplyAsync(byte[] data, IParser<TRec> parser)
		{
			object result = null;
			var signal = new ManualResetEvent(false);
			Task<TRec> task = null;
			lock (portLock)
			{
				// Starting a session replaces any earlier one, which the setter disposes.
				Session = parser.StartSession(incomingQueue);
				serialPort.DiscardInBuffer();
				serialPort.DiscardOutBuffer();

				// The subscription exists before the write runs inside Task.Run, so a reply or
				// error arriving right after the write is not missed.
				var subscription = Observable.Merge<object>(Observable.Merge<object>(successes, failures), timeouts)
					.Subscribe (
						o =>
						{
							// Only the first decisive event counts, and later ticks or messages
							// are ignored.
							if (result != null)
							{
								return;
							}

							if (o is ElapsedEventArgs)
							{
								logger.Error(string.Format("{0} incoming message timeout", serialPort.PortName));
								// A timeout alone does not end the call: waiting continues through
								// later ticks until RegisterFailure returns true.
								if (bucket.RegisterFailure())
								{
									logger.Critical(string.Format ("{0} permanent failure", serialPort.PortName));
									result = new Exception ("No reply received.");
									signal.Set();
								}
							}
							else
							{
								// A success or a port error stops the timer and ends the wait, and
								// an error is rethrown from the task.
								timer.Enabled = false;
								result = o;
								signal.Set();
							}
							
						}, e =>
						{						
						},
						() =>
						{							
						}
					);

                task = Task.Run(() =>
                {
                    try
                    {                        
                        serialPort.Write(data, 0, data.Length);
                        logger.Verbose(string.Format("{0} sent: {1}", serialPort.PortName, data.GetFriendlyAscii()));
                        // The timer starts only after the write, so QueryTimeout counts from the
                        // sent request.
                        timer.Enabled = true;                        
                        signal.WaitOne();
                        
                        if (result is Exception)
						{
							throw (result as Exception);
						}
						return (result as TRec);
                    }
                    finally
                    {
                        // Runs whether the write throws or the wait ends, so the timer stops and
                        // this call's subscription stops receiving events.
                        timer.Enabled = false;                        
						subscription.Dispose();
						signal.Dispose();
						
                    }
                });
			}
			return task;
		}

		public void ResetErrors()
		{
			bucket.Reset();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			if (disposing)
			{
				// The port is closed and unhooked before it is disposed, and the timer, session,
				// subjects and bucket follow.
				serialPort.Close();
				serialPort.DataReceived -= DataReceivedHandler;
				serialPort.ErrorReceived -= ErrorReceivedHandler;
				serialPort.Dispose();
				
				timer.Dispose();
				Session = null;
				successes.Dispose();
				failures.Dispose();
				if (bucket is IDisposable)
				{
					(bucket as IDisposable).Dispose();
				}
			}

			disposed = true;
		}

		~SerialCommunicator()
		{
			// The finalizer only marks the object disposed, because managed members are released
			// only through Dispose().
			Dispose(false);
		}
	}
}
