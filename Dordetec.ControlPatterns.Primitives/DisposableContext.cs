/*
 * Collects disposable objects as they are created and disposes them together, newest first. Each
 * Execute or Add call first checks that the context is still live. If the supplied delegate or
 * task throws, the context disposes everything gathered so far and rethrows, so any later call
 * gets ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dordetec.ControlPatterns.Primitives
{
	public class DisposableContext : IDisposable
	{
		private readonly Stack<IDisposable> stack = new Stack<IDisposable>();
		private bool disposed = false;

		public T Execute<T>(Func<T> action)
		{
			this.AssertNotDisposed();

			try
			{
				return action();
			}
			catch
			{
				this.Dispose();
				throw;
			}
		}

		public void Execute(Action action)
		{
			// Adapts the void action to the generic overload through the placeholder Unit result.
			this.Execute<Unit>(() =>
			{
				action();
				return Unit.Default;
			});
		}

		public async Task<T> ExecuteAsync<T>(Func<Task<T>> taskProvider)
		{
			this.AssertNotDisposed();

			try
			{
				return await taskProvider().ConfigureAwait(false);
			}
			catch
			{
				this.Dispose();
				throw;
			}
		}

		public Task ExecuteAsync(Func<Task> taskProvider)
		{
			var task = new Func<Task<Unit>>(async () =>
			{
				await taskProvider().ConfigureAwait(false);
				return Unit.Default;
			});

			return this.ExecuteAsync(task);
		}

		public T Add<T>(Func<T> provider)
			where T : IDisposable
		{
			this.AssertNotDisposed();

			try
			{
				// A result is pushed only after the provider returns, so a throwing provider adds
				// nothing to dispose.
				var result = provider();
				this.stack.Push(result);
				return result;
			}
			catch
			{
				this.Dispose();
				throw;
			}
		}

		public async Task<T> AddAsync<T>(Func<Task<T>> taskProvider)
			where T : IDisposable
		{
			this.AssertNotDisposed();

			try
			{
				var result = await taskProvider().ConfigureAwait(false);
				this.stack.Push(result);
				return result;
			}
			catch
			{
				this.Dispose();
				throw;
			}
		}

		private void AssertNotDisposed()
		{
			if (this.disposed)
			{
				throw new ObjectDisposedException("DisposableContext");
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (this.disposed)
			{
				return;
			}

			if (disposing)
			{
				// Stack enumeration runs from the last pushed item to the first, giving reverse
				// creation order.
				foreach (var @object in this.stack)
				{
					@object.Dispose();
				}
			}

			this.disposed = true;
		}

		~DisposableContext()
		{
			// Passing false only sets the flag and leaves the stacked objects untouched.
			this.Dispose(false);
		}
	}
}
