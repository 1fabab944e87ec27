using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace Dordetec.Functional
{
    public static class NullExtensions
    {
        /// <summary>
        /// Drops null elements, keeping source order.
        /// </summary>
        public static IEnumerable<T> NonNull<T>(this IEnumerable<T> source)
            where T : class =>
            source.Where(item => item != null);

        public static IObservable<T> NonNull<T>(this IObservable<T> source)
            where T : class =>
            source.Where(item => item != null);

        /// <summary>
        /// Applies mapper to a held value; null stays null.
        /// </summary>
        public static TR? Map<T, TR>(this T? nullable, Func<T, TR> mapper)
            where T : struct
            where TR : struct =>
            nullable.HasValue
                ? mapper(nullable.GetValueOrDefault())
                : (TR?)null;
    }
}
