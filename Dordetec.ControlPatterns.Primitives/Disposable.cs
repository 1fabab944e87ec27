/*
 * Wraps an action so it runs at most once on disposal, even when Dispose is called repeatedly or
 * from several threads.
 */
using System;

namespace Dordetec.ControlPatterns.Primitives
{
	internal class Disposable : IDisposable
	{
		private readonly Action disposingAction;
		private bool disposed = false;
		private readonly object mutex = new object();

		public Disposable(Action disposingAction)
		{
			this.disposingAction = disposingAction;
		}

		public void Dispose()
		{
			var raiseEvent = false;
			lock (this.mutex)
			{
				if (this.disposed)
					return;

				this.disposed = true;
				raiseEvent = true;
			}

			if (raiseEvent)
			{
				// Runs outside the lock, so the action never executes while holding the mutex.
				this.disposingAction();
			}
		}
	}
}
