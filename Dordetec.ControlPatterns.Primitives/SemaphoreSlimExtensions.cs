/*
 * Turns waiting on a SemaphoreSlim into a disposable handle. Each method takes one slot, then
 * returns an object whose first Dispose releases it, so a using block frees the slot.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dordetec.ControlPatterns.Primitives
{
	public static class SemaphoreSlimExtensions
	{
		public static async Task<IDisposable> LockAsync(this SemaphoreSlim semaphore)
		{
			await semaphore.WaitAsync().ConfigureAwait(false);
			return new Disposable(() => semaphore.Release());
		}

		public static async Task<IDisposable> LockAsync(this SemaphoreSlim semaphore, CancellationToken token)
		{
			// If the token is cancelled during the wait, the exception propagates and no handle
			// exists, so nothing is released.
			await semaphore.WaitAsync(token).ConfigureAwait(false);
			return new Disposable(() => semaphore.Release());
		}

		public static IDisposable Lock(this SemaphoreSlim semaphore)
		{
			semaphore.Wait();
			return new Disposable(() => semaphore.Release());
		}

		public static IDisposable Lock(this SemaphoreSlim semaphore, CancellationToken token)
		{
			semaphore.Wait(token);
			return new Disposable(() => semaphore.Release());
		}
	}
}
