using System;
using System.Collections.Generic;
using System.Linq;

namespace Dordetec.Functional
{
	public static class DictionaryExtensions
	{
		/// <summary>
		/// The factory runs only when the key is absent, and its result is stored before being
		/// returned.
		/// </summary>
		public static TValue GetOrCreate<TKey, TValue>(
			this IDictionary<TKey, TValue> dictionary,
			TKey key,
			Func<TValue> valueFactory)
		{
			if (dictionary.TryGetValue(key, out var value))
				return value;
			value = valueFactory();
			dictionary[key] = value;
			return value;
		}

		/// <summary>
		/// The value is evaluated by the caller even when the key already exists.
		/// </summary>
		public static TValue GetOrPut<TKey, TValue>(
			this IDictionary<TKey, TValue> dictionary,
			TKey key,
			TValue value)
			=> dictionary.GetOrCreate(key, () => value);

		/// <summary>
		/// Exactly one of updater or factory runs; the result always overwrites the entry.
		/// </summary>
		public static TValue UpdateOrCreate<TKey, TValue>(
			this IDictionary<TKey, TValue> dictionary,
			TKey key,
			Func<TValue, TValue> updater,
			Func<TValue> valueFactory)
		{
			var newValue = dictionary.TryGetValue(key, out var oldValue)
				? updater(oldValue)
				: valueFactory();
			dictionary[key] = newValue;
			return newValue;
		}

		public static TValue UpdateOrPut<TKey, TValue>(
			this IDictionary<TKey, TValue> dictionary,
			TKey key,
			Func<TValue, TValue> updater,
			TValue value)
			=> dictionary.UpdateOrCreate(key, updater, () => value);

		/// <summary>
		/// A missing key counts as 0 unless nonExistentAsZero is false, in which case it throws; a
		/// new key ends at 1.
		/// </summary>
		public static int Increment<TKey>(
			this IDictionary<TKey, int> dictionary,
			TKey key,
			bool nonExistentAsZero = true)
		{
			if (!dictionary.TryGetValue(key, out var value) && !nonExistentAsZero)
				throw new KeyNotFoundException($"Key {key} not found.");
			dictionary[key] = ++value;
			return value;
		}

		/// <summary>
		/// A missing key becomes -1 when allowed. A result of 0 removes the entry by default, but 0
		/// is still returned; negative values are kept.
		/// </summary>
		public static int Decrement<TKey>(
			this IDictionary<TKey, int> dictionary,
			TKey key,
			bool removeWhenZero = true,
			bool nonExistentAsZero = true)
		{
			if (!dictionary.TryGetValue(key, out var value) && !nonExistentAsZero)
				throw new KeyNotFoundException($"Key {key} not found.");
			// With removeWhenZero false, a zero count stays stored.
			if (--value == 0 && removeWhenZero)
				dictionary.Remove(key);
			else
				dictionary[key] = value;
			return value;
		}

		/// <summary>
		/// Wraps the out-parameter lookup in an Option, so None means the key is absent, not a null
		/// value.
		/// </summary>
		public static Option<TValue> TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
			=> dictionary.TryGetValue(key, out var value) ? Option.Some(value) : Option<TValue>.None;

		public static Option<TValue> TryGetValue<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
			=> dictionary.TryGetValue(key, out var value) ? Option.Some(value) : Option<TValue>.None;

		/// <summary>
		/// Duplicate keys throw, as with Enumerable.ToDictionary.
		/// </summary>
		public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(
			this IEnumerable<KeyValuePair<TKey, TValue>> source,
			IEqualityComparer<TKey> comparer = null)
			=> source.ToDictionary(kvp => kvp.Key, kvp => kvp.Value, comparer ?? EqualityComparer<TKey>.Default);

		public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(
			this IEnumerable<Tuple<TKey, TValue>> source,
			IEqualityComparer<TKey> comparer = null)
			=> source.ToDictionary(tuple => tuple.Item1, tuple => tuple.Item2, comparer ?? EqualityComparer<TKey>.Default);

		/// <summary>
		/// Stores an item in a collection in the dictionary that serves as a register.
		/// </summary>
		/// <typeparam name="TKey">Type of keys.</typeparam>
		/// <typeparam name="TCollection">Type of collection of values.</typeparam>
		/// <typeparam name="TValue">Type of values.</typeparam>
		/// <param name="register">Register dictionary.</param>
		/// <param name="key">Object that identifies a collection of values.</param>
		/// <param name="value">Value to register.</param>
		/// <param name="collectionFactory">Callback that constructs a new collection when there is no collection registered with the given key.</param>
		public static void AddToRegister<TKey, TCollection, TValue>(
			this IDictionary<TKey, TCollection> register,
			TKey key,
			TValue value,
			Func<TCollection> collectionFactory)
			where TCollection : ICollection<TValue>
			=> register.GetOrCreate(key, collectionFactory).Add(value);

		/// <summary>
		/// Stores an item in a collection in the dictionary that serves as a register.
		/// </summary>
		/// <typeparam name="TKey">Type of keys.</typeparam>
		/// <typeparam name="TCollection">Type of collection of values.</typeparam>
		/// <typeparam name="TValue">Type of values.</typeparam>
		/// <param name="register">Register dictionary.</param>
		/// <param name="key">Object that identifies a collection of values.</param>
		/// <param name="value">Value to register.</param>
		public static void AddToRegister<TKey, TCollection, TValue>(
			this IDictionary<TKey, TCollection> register,
			TKey key,
			TValue value)
			where TCollection : ICollection<TValue>, new()
			=> register.GetOrCreate(key, () => new TCollection()).Add(value);

		/// <summary>
		/// Removes an item in a collection in the dictionary that serves as a register.
		/// </summary>
		/// <typeparam name="TKey">Type of keys.</typeparam>
		/// <typeparam name="TCollection">Type of collection of values.</typeparam>
		/// <typeparam name="TValue">Type of values.</typeparam>
		/// <param name="register">Register dictionary.</param>
		/// <param name="key">Object that identifies a collection of values.</param>
		/// <param name="value">Value to remove from the register.</param>
		/// <param name="removeCollectionWhenEmpty">A value that indicates whether to remove a collection of values from the register when it is empty.</param>
		/// <param name="throwWhenKeyNotFound">A value that indicates whether to throw an exception when a key is not found in the register.</param>
		/// <returns>true when a collection of values is found in the register and the value was removed; otherwise, false.</returns>
		public static bool RemoveFromRegister<TKey, TCollection, TValue>(
			this IDictionary<TKey, TCollection> register,
			TKey key,
			TValue value,
			bool removeCollectionWhenEmpty = true,
			bool throwWhenKeyNotFound = false)
			where TCollection : ICollection<TValue>
		{
			// The collection is dropped even when the value was not in it, as long as it is empty.
			if (register.TryGetValue(key, out var collection))
			{
				var removed = collection.Remove(value);
				if (removeCollectionWhenEmpty && collection.Count == 0)
					register.Remove(key);
				return removed;
			}
			if (throwWhenKeyNotFound)
				throw new KeyNotFoundException($"Key {key} not found.");
			return false;
		}
	}
}
