/*
 * Concatenation helpers: StartWith puts the given elements in front of a sequence, and Concat
 * lazily flattens a sequence of sequences in order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dordetec.Functional
{
	public static class ConcatenationExtensions
	{
		public static IEnumerable<T> StartWith<T>(this IEnumerable<T> sequence, params T[] elements)
			=> elements.Concat(sequence);

		public static IEnumerable<T> Concat<T>(this IEnumerable<IEnumerable<T>> sources)
		{
			foreach (var source in sources)
				foreach (var element in source)
					yield return element;
		}
	}
}
