/*
 * Builds an IEqualityComparer<T> from keys that are added as pairs of equality check and hash
 * function, so every key affects both Equals and GetHashCode. Equals requires all keys to match.
 * GetHashCode passes each key's hash to the combiner in the order the keys were added. Build
 * copies the lists and captures the current combiner, so later Add or SetHashCombiner calls do not
 * change comparers already built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dordetec.Functional
{
	public class EqualityComparerBuilder<T>
	{
		private readonly List<Func<T, T, bool>> comparers = new List<Func<T, T, bool>>();
		private readonly List<Func<T, int>> hashers = new List<Func<T, int>>();
		private Func<IEnumerable<int>, int> hashCombiner = DefaultHashCombine;

		public IEqualityComparer<T> Build()
			=> new Comparer(comparers.ToList(), hashers.ToList(), hashCombiner);

		public EqualityComparerBuilder<T> SetHashCombiner(Func<IEnumerable<int>, int> hashCombiner)
		{
			this.hashCombiner = hashCombiner;
			return this;
		}

		public EqualityComparerBuilder<T> Add<TProperty>(Func<T, TProperty> selector, IEqualityComparer<TProperty> comparer)
			=> Add(selector, (px, py) => comparer.Equals(px, py), p => comparer.GetHashCode(p));

		public EqualityComparerBuilder<T> Add<TProperty>(Func<T, TProperty> selector)
			where TProperty : IEquatable<TProperty>
			=> Add(selector, (px, py) => px.Equals(py), p => p.GetHashCode());

		public EqualityComparerBuilder<T> Add<TProperty>(Func<T, TProperty> selector, Func<TProperty, TProperty, bool> comparer, Func<TProperty, int> hasher)
		{
			comparers.Add((x, y) =>
			{
				var px = selector(x);
				var py = selector(y);
				// Two null keys are equal, and a null key never equals a non-null one, so the
				// supplied comparer only ever sees non-null values.
				if (px == null)
					return py == null;
				if (py == null)
					return false;
				return comparer(px, py);
			});
			hashers.Add(x =>
			{
				var px = selector(x);
				// A null key hashes to 0, which keeps equal null keys consistent with their hash.
				return px == null ? 0 : hasher(px);
			});
			return this;
		}

		/// <summary>
		/// With key hashes 2 and 3 the result is (1*31+2)*31+3 = 1026. Overflow wraps unless
		/// checked arithmetic is enabled.
		/// </summary>
		public static int DefaultHashCombine(IEnumerable<int> data)
			=> data.Aggregate(1, (acc, x) => (acc * 31) + x);

		private class Comparer : IEqualityComparer<T>
		{
			private readonly IReadOnlyList<Func<T, T, bool>> comparers;
			private readonly IReadOnlyList<Func<T, int>> hashers;
			private readonly Func<IEnumerable<int>, int> hashCombiner;

			public Comparer(IReadOnlyList<Func<T, T, bool>> comparers, IReadOnlyList<Func<T, int>> hashers, Func<IEnumerable<int>, int> hashCombiner)
			{
				this.comparers = comparers;
				this.hashers = hashers;
				this.hashCombiner = hashCombiner;
			}

			public bool Equals(T x, T y)
			{
				// A null object equals only null and hashes to 0, and the key functions never run
				// on it.
				if (x == null)
					return y == null;
				if (y == null)
					return false;
				return comparers.All(c => c(x, y));
			}

			public int GetHashCode(T obj)
				=> obj == null ? 0 : hashCombiner(hashers.Select(h => h(obj)));
		}
	}
}
