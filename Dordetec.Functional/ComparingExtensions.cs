using System.Collections.Generic;

namespace Dordetec.Functional
{
	public static class ComparingExtensions
	{
		/// <summary>
		/// Lexicographic order; when one sequence is a prefix of the other, the shorter one sorts
		/// first, e.g. [1,2] before [1,2,0].
		/// </summary>
		public static int CompareTo<T>(
			this IEnumerable<T> first,
			IEnumerable<T> second,
			IComparer<T> comparer = null)
		{
			comparer = comparer ?? Comparer<T>.Default;
			using (var fi = first.GetEnumerator())
			using (var si = second.GetEnumerator())
			{
				while (fi.MoveNext())
				{
					if (!si.MoveNext())
						return 1; // first has more elements.
					var result = comparer.Compare(fi.Current, si.Current);
					if (result == 0)
						continue;
					return result;
				}
				return si.MoveNext() ? -1 : 0; // second has more elements, or both have the same number of elements.
			}
		}
	}
}
