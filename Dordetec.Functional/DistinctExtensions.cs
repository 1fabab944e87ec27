/*
 * Holds two filters. The observable Distinct timestamps each item and keeps a queue of items that
 * are within retentionSpan of the newest one. It emits an item only when an equal value is already
 * in that window. The enumerable DistinctUntilChanged drops runs of adjacent equal items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace Dordetec.Functional
{
	public static class DistinctExtensions
	{
		public static IObservable<T> Distinct<T>(
			this IObservable<T> source,
			TimeSpan retentionSpan,
			IEqualityComparer<T> comparer = null,
			IScheduler scheduler = null)
		{
			Assert.GreaterOrEqual(retentionSpan, TimeSpan.Zero, nameof(retentionSpan));
			comparer = comparer ?? EqualityComparer<T>.Default;
			var timestamped = scheduler == null ? source.Timestamp() : source.Timestamp(scheduler);
			return timestamped.Scan(
					Tuple.Create<ImmutableQueue<Timestamped<T>>, Option<T>>(ImmutableQueue<Timestamped<T>>.Empty.Instance, Option<T>.None),
					(acc, item) =>
					{
						// Items older than the span are dropped from the front, which relies on
						// the queue being in arrival order. The difference must exceed the span,
						// so with a span of 5s an item at t=0 still counts for an arrival at t=5
						// but not at t=6.
						var unexpiredValues = acc.Item1.DequeueWhile(t => item.Timestamp - t.Timestamp > retentionSpan);

						var kept = unexpiredValues.Enqueue(item);
						// The check runs against the window before the new item is added, so an
						// item never matches itself.
						if (unexpiredValues.EnumerateWithoutOrder().Select(t => t.Value).Contains(item.Value, comparer))
							return Tuple.Create(kept, Option.Some(item.Value));

						return Tuple.Create(kept, Option<T>.None);
					},
					false)
				.Choose(t => t.Item2);
		}

		/// <summary>
		/// Returns a sequence that contains no adjacent equal items.
		/// </summary>
		/// <typeparam name="T">Type of elements.</typeparam>
		/// <param name="source">Source sequence.</param>
		/// <param name="comparer">The equality comparer to use.</param>
		public static IEnumerable<T> DistinctUntilChanged<T>(
			this IEnumerable<T> source,
			IEqualityComparer<T> comparer = null)
		{
			using (var sourceIterator = source.GetEnumerator())
			{
				if (!sourceIterator.MoveNext())
					yield break;

				var last = sourceIterator.Current;
				// The first item is always yielded, and an empty source yields nothing.
				yield return last;

				comparer = comparer ?? EqualityComparer<T>.Default;
				while (sourceIterator.MoveNext())
				{
					var item = sourceIterator.Current;
					if (!comparer.Equals(last, item))
					{
						yield return item;
						// last changes only when an item is emitted, so each item is compared with
						// the most recently yielded one: 1,1,2,2,1 yields 1,2,1.
						last = item;
					}
				}
			}
		}
	}
}
