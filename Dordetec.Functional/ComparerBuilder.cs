/*
 * Builds an IComparer<T> from an ordered list of key comparisons. Add appends a key and returns
 * the builder for chaining. Compare returns the first non-zero key result, or 0 when every key
 * ties, so keys (Name, Age) fall through to Age only when names are equal. Null objects and null
 * keys sort before non-null ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dordetec.Functional
{
	public class ComparerBuilder<T>
	{
		private List<Func<T, T, int>> comparers = new List<Func<T, T, int>>();

		/// <summary>
		/// The list is copied, so keys added after Build do not affect comparers that were already
		/// built.
		/// </summary>
		public IComparer<T> Build()
			=> new Comparer(comparers.ToList());

		public ComparerBuilder<T> Add<TProperty>(Func<T, TProperty> selector, bool descending = false)
			where TProperty : IComparable<TProperty>
			=> Add(selector, (px, py) => px.CompareTo(py), descending);

		public ComparerBuilder<T> Add<TProperty>(Func<T, TProperty> selector, IComparer<TProperty> comparer, bool descending = false)
			=> Add(selector, (px, py) => comparer.Compare(px, py), descending);

		public ComparerBuilder<T> Add<TProperty>(Func<T, TProperty> selector, Func<TProperty, TProperty, int> comparer, bool descending = false)
		{
			comparers.Add((x, y) =>
			{
				// Swapping the arguments before selecting keys reverses the order, and it also
				// puts null keys last in descending order.
				if (descending)
				{
					var temp = x;
					x = y;
					y = temp;
				}
				var px = selector(x);
				var py = selector(y);
				if (px == null)
					return py == null ? 0 : -1;
				if (py == null)
					return 1;
				return comparer(px, py);
			});
			return this;
		}

		private class Comparer : IComparer<T>
		{
			private readonly IReadOnlyList<Func<T, T, int>> comparers;

			public Comparer(IReadOnlyList<Func<T, T, int>> comparers)
			{
				this.comparers = comparers;
			}

			public int Compare(T x, T y)
			{
				if (x == null)
					return y == null ? 0 : -1;
				if (y == null)
					return 1;
				return comparers.Select(comparer => comparer(x, y))
					.TryFindFirst(c => c != 0)
					.WithDefault(0);
			}
		}
	}
}
