/*
 * Lazily splits an enumerable into consecutive chunks of bufferSize items; the leftover items form
 * a shorter final chunk.
 */
using System.Collections.Generic;

namespace Dordetec.Functional
{
	public static class BufferExtensions
	{
		public static IEnumerable<IReadOnlyList<T>> Buffer<T>(this IEnumerable<T> source, int bufferSize)
		{
			// Because this is an iterator, a size below 1 throws only when enumeration begins.
			Assert.GreaterOrEqual(bufferSize, 1, nameof(bufferSize));

			var buffer = new List<T>(bufferSize);
			foreach (var item in source)
			{
				buffer.Add(item);
				if (buffer.Count == bufferSize)
				{
					yield return buffer;
					// A fresh list is allocated after each yield, so chunks already returned are
					// never overwritten.
					buffer = new List<T>(bufferSize);
				}
			}

			if (buffer.Count > 0)
				yield return buffer;
		}
	}
}
