/*
 * Counts failures as drops in a bucket that holds at most maxDrops and leaks one drop every
 * dropPeriod milliseconds while it holds any. A failure that arrives when the bucket is full
 * raises Overflowed and returns true. All counting happens under one lock.
 */
using System;
using System.Threading;
using System.Timers;
using Dordetec.ControlPatterns;

namespace Dordetec.Dranetra.Devices.ControlPatterns
{
	public class TimerBucket
		: IBucket
	{
		private readonly int maxDrops;
		private int drops;
		private System.Timers.Timer timer;
		private object theLock;
		private bool disposed;

		public TimerBucket(int maxDrops, int dropPeriod)
		{
			this.maxDrops = maxDrops;
			timer = new System.Timers.Timer(dropPeriod);
			timer.Elapsed += DropRemoved;
			drops = 0;
			theLock = new object();
		}

		private void DropRemoved(object sender, ElapsedEventArgs e)
		{
			lock (theLock)
			{
				if (drops > 0)
				{
					drops--;
					if (drops == 0)
					{
						timer.Enabled = false;
					}
				}
			}
		}

		public bool RegisterFailure()
		{
			lock (theLock)
			{
				if (drops == maxDrops)
				{
					timer.Enabled = false;
					// Disabling and re-enabling restarts the interval, so the next leak comes a
					// full period after the overflow.
					timer.Enabled = true;
					OnOverflowed();
					return true;
				}
				else
				{
					drops++;
					timer.Enabled = true;
					return false;
				}
			}
		}

		public event EventHandler Overflowed;

		private void OnOverflowed()
		{
			var handler = Overflowed;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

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
				timer.Dispose();
			}
			disposed = true;
		}

		~TimerBucket()
		{
			Dispose(false);
		}

		public void Reset()
		{
			lock (theLock)
			{
				// The timer is left running, and its ticks find zero and change nothing until a
				// new failure adds a drop.
				drops = 0;
			}
		}
	}
}
