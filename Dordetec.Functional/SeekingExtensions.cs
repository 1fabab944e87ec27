using System;
using System.Collections.Generic;
using System.Linq;

namespace Dordetec.Functional
{
    public static class SeekingExtensions
    {
        /// <summary>
        /// Finds the first element that matches the given predicate and
        /// returns its value wrapped in a <see cref="Option{T}"/> instance.
        /// If no element matches the predicate, then <see cref="Option{T}.None"/>
        /// is returned.
        /// </summary>
        public static Option<T> TryFindFirst<T>(
            this IEnumerable<T> source,
            Predicate<T> predicate)
        {
            // Returns at the first match, so the remaining elements are never enumerated. This
            // works on an infinite source as long as something matches.
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    return Option.Some(item);
                }
            }
            return Option<T>.None;
        }

        /// <summary>
        /// Finds the first element that matches the given predicate and
        /// returns its value and its index wrapped in a <see cref="Tuple{T, Int32}"/>
        /// that is wrapped in a <see cref="Option{T}"/> instance.
        /// If no element matches the predicate, then <see cref="Option{T}.None"/>
        /// is returned.
        /// </summary>
        public static Option<Tuple<T, int>> TryFindFirst<T>(
            this IEnumerable<T> source,
            Func<T, Int32, bool> predicate)
        {
            // index counts every element from 0, not only matches.
            var index = 0;
            foreach (var item in source)
            {
                if (predicate(item, index))
                {
                    return Option.Some(Tuple.Create(item, index));
                }
                index++;
            }
            return default(Option<Tuple<T, int>>);
        }

        /// <summary>
        /// Finds the last element that matches the given predicate and
        /// returns its value wrapped in a <see cref="Option{T}"/> instance.
        /// If no element matches the predicate, then <see cref="Option{T}.None"/>
        /// is returned.
        /// </summary>
        public static Option<T> TryFindLast<T>(
            this IEnumerable<T> source,
            Predicate<T> predicate) 
            => source.Aggregate(
                   Option<T>.None, 
                   (last, item) => 
                       predicate(item)
                       ? Option.Some(item)
                       : last);

        /// <summary>
        /// Finds the last element that matches the given predicate and
        /// returns its value and its index wrapped in a <see cref="Tuple{T, Int32}"/>
        /// that is wrapped in a <see cref="Option{T}"/> instance.
        /// If no element matches the predicate, then <see cref="Option{T}.None"/>
        /// is returned.
        /// </summary>
        public static Option<Tuple<T, int>> TryFindLast<T>(
            this IEnumerable<T> source,
            Func<T, Int32, bool> predicate)
        {
            // Walks the whole source, because a later match overwrites an earlier one. For
            // example, [a, b, a] searched for a gives (a, 2). An infinite source never returns.
            var index = 0;
            var last = default(Option<Tuple<T, int>>);
            foreach (var item in source)
            {
                if (predicate(item, index))
                {
                    last = Option.Some(Tuple.Create(item, index));
                }
                index++;
            }
            return last;
        }
    }
}
