using System;

namespace Dordetec.Dranetra.Devices.ControlPatterns
{
	/// <summary>
	///   Represents a failure register.
	/// </summary>
	public interface IBucket
	{
		/// <summary>
		///   Registers a failure.
		/// </summary>
		/// <returns>
		///   <code>true</code> if the bucket has overflowed,
		///   otherwise <code>false</code>.
		/// </returns>
		bool RegisterFailure();

		/// <summary>
		///   Reset the failure register.
		/// </summary>
		void Reset();

		/// <summary>
		///   Raised when the bucket has overflowed.
		/// </summary>
		event EventHandler Overflowed;
	}

	/// <summary>
	///   Defines a slim bucket.
	/// </summary>
	public class SlimBucket : IBucket
	{
		private readonly TimeSpan dropPeriod;
		private readonly int maxDrops;
		private readonly bool raiseOnce;
		private bool hasRaised;

		private int drops;
		private DateTimeOffset lastLeak;
		private readonly object theLock = new object();

		/// <summary>
		///   Initializes a slim bucket with the specified capacity.
		/// </summary>
		/// <param name="maxDrops">Capacity of the bucket before a drop causes it to overflow.</param>
		/// <param name="dropPeriod">Time period in milliseconds before the bucket capacity decrements.</param>
		/// <param name="raiseOnce">Flag to raise the <see cref="Overflowed"/> event only on the initial overflow.</param>
		public SlimBucket(int maxDrops, int dropPeriod, bool raiseOnce = true)
		{
			this.maxDrops = maxDrops;
			this.dropPeriod = TimeSpan.FromMilliseconds(dropPeriod);
			this.raiseOnce = raiseOnce;

			drops = 0;
		}

		/// <summary>
		///   Registers a failure.
		/// </summary>
		/// <returns>
		///   true if the bucket has overflowed, false otherwise.
		/// </returns>
		public bool RegisterFailure()
		{
			lock (theLock)
			{
				var updateTime = DateTimeOffset.UtcNow;

				// If there are drops, shrink the bucket down to a single capacity taking into account the wait period
				var remainder = updateTime.Subtract(lastLeak);
				// Leaks one drop for each whole period since lastLeak, moving lastLeak forward by
				// exact periods so the leftover time counts toward the next leak. For example, a
				// 1000 ms period with 2500 ms elapsed removes two drops and keeps 500 ms.
				while (drops > 0 && remainder.CompareTo(dropPeriod) >= 0)
				{
					drops--;
					lastLeak = lastLeak.Add(dropPeriod);
					remainder = remainder.Subtract(dropPeriod);
				}

				// Capacity is maxDrops failures; the failure after that overflows. With maxDrops
				// of zero or less, every failure overflows.
				if (drops < maxDrops)
				{
					// An empty bucket starts its leak clock at this failure, so time spent idle
					// never counts as leakage.
					if (drops == 0)
						lastLeak = updateTime;
					drops++;
					return false;
				}

				// While full, every further failure restarts the leak clock, so the bucket only
				// drains after a full quiet period.
				lastLeak = updateTime;
				OnOverflowed();

				return true;
			}
		}

		/// <summary>
		///   Raised when the bucket has overflowed.
		/// </summary>
		public event EventHandler Overflowed;

		private void OnOverflowed()
		{
			// With raiseOnce, the event fires only on the first overflow until Reset clears
			// hasRaised. RegisterFailure still returns true on every overflow.
			if (hasRaised && raiseOnce)
				return;

			hasRaised = true;
			var handler = Overflowed;
			// The handler runs inside the lock, so it must not block on another thread that is
			// trying to register a failure.
			if (handler != null) handler(this, EventArgs.Empty);
		}

		/// <summary>
		///   Disposes this slim bucket
		/// </summary>
		public void Dispose()
		{
			// do nothing at present
		}

		/// <summary>
		///   Resets the bucket.
		/// </summary>
		public void Reset()
		{
			lock (theLock)
			{
				drops = 0;
				lastLeak = DateTimeOffset.UtcNow;
				hasRaised = false;
			}
		}
	}
}
