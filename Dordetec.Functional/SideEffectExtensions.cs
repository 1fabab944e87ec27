/*
 * Runs an action once for each element, either eagerly (ForEach, Enumerate) or lazily as elements
 * pass through (the Do overloads). The lazy Do variants do nothing until their result is
 * enumerated or subscribed to. They repeat the action on every later enumeration.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace Dordetec.Functional
{
    public static class SideEffectExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        public static void Enumerate<T>(this IEnumerable<T> source)
        {
            // Forces a lazy sequence, such as one built with Do, to run to the end, discarding
            // each item.
            source.ForEach(_ => { });
        }

        public static IEnumerable<T> Do<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                // The action runs before the item is handed on, so the consumer sees its effect
                // already applied.
                action(item);
                yield return item;
            }
        }

        public static IEnumerable<T> Do<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            using (var enumerator = source.GetEnumerator())
            {
                for (var count = 0; enumerator.MoveNext(); count++)
                {
                    var currentItem = enumerator.Current;
                    // count is zero-based: the first item gets 0, the second 1.
                    action(currentItem, count);
                    yield return currentItem;
                }
            }
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T, int> action)
        {
            // Pairs each value with its index, runs the action on the pair, then unwraps the value
            // again.
            return source
                .Select((t, i) => Tuple.Create(t, i))
                .Do(t => action(t.Item1, t.Item2))
                .Select(t => t.Item1);
        }
    }
}
