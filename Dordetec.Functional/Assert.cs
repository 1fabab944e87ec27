/*
 * Argument guards used within the library: each method returns when its condition holds and
 * otherwise throws, so a caller can validate before doing any work.
 */
using System;
using System.Collections.Generic;

namespace Dordetec.Functional
{
	internal static class Assert
	{
		public static void GreaterOrEqual<T>(T value, T limit, string argumentName)
			where T : IComparable<T>
		{
			// A value equal to the limit passes, so GreaterOrEqual(1, 1, ...) returns, while 0
			// against a limit of 1 throws with both numbers in the message.
			if (value.CompareTo(limit) >= 0)
				return;
			throw new ArgumentOutOfRangeException(argumentName, value, $"{argumentName} cannot be less than: {limit}. Was: {value}.");
		}

		public static void NonZero(int value, string argumentName)
		{
			if (value != 0)
				return;
			throw new ArgumentException($"{argumentName} cannot be 0.", argumentName);
		}

		public static void NotEmpty<T>(ICollection<T> collection, string argumentName)
		{
			if (collection.Count != 0)
				return;
			// An empty collection raises InvalidOperationException rather than an argument
			// exception.
			throw new InvalidOperationException($"The collection {argumentName} is empty.");
		}

		public static void NotEmpty<T>(IReadOnlyCollection<T> collection, string argumentName)
		{
			if (collection.Count != 0)
				return;
			throw new InvalidOperationException($"The collection {argumentName} is empty.");
		}
	}
}
