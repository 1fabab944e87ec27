/*
 * Runs an asynchronous selector on each item of an observable and emits the results in source
 * order. Each item becomes a deferred Observable.FromAsync, and Concat subscribes to these one at
 * a time, so a task starts only after the previous one has completed. In the token overloads, the
 * token is cancelled when the subscription is disposed.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Dordetec.Functional
{
	public static class AsyncExtensions
	{
		public static IObservable<TResult> SelectAsync<TSource, TResult>(
			this IObservable<TSource> source,
			Func<TSource, CancellationToken, Task<TResult>> selector)
		{
			// A faulted task ends the whole resulting sequence with that error.
			return source.Select(item => Observable.FromAsync(token => selector(item, token)))
				.Concat();
		}

		public static IObservable<Unit> SelectAsync<T>(
			this IObservable<T> source,
			Func<T, CancellationToken, Task> selector)
		{
			return source.Select(item => Observable.FromAsync(token => selector(item, token)))
				.Concat();
		}

		public static IObservable<TResult> SelectAsync<TSource, TResult>(
			this IObservable<TSource> source,
			Func<TSource, Task<TResult>> selector)
		{
			return source.Select(item => Observable.FromAsync(() => selector(item)))
				.Concat();
		}

		public static IObservable<Unit> SelectAsync<T>(
			this IObservable<T> source,
			Func<T, Task> selector)
		{
			return source.Select(item => Observable.FromAsync(() => selector(item)))
				.Concat();
		}
	}
}
