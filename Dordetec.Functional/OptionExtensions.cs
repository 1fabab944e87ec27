/*
 * Extension methods that connect an Option type to sequences, observables, nullable structs and
 * LINQ query syntax. The Choose overloads drop empty options and unwrap the rest. TryPick and Pick
 * build on that to return the first present result, and their observable forms block the caller
 * with Wait. ToOption and ToNullable convert between Option and Nullable, and Select/SelectMany
 * forward to Map and Bind so options can appear in from…select queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace Dordetec.Functional
{
    public static class OptionExtensions
    {
        #region Chose

        /// <summary>
        /// Filtering is lazy, and HasValue is checked before Value is read, so an empty option
        /// never reaches Value.
        /// </summary>
        public static IEnumerable<T> Choose<T>(this IEnumerable<Option<T>> source) =>
            source
                .Where(s => s.HasValue)
                .Select(s => s.Value);

        public static IEnumerable<TResult> Choose<TSource, TResult>(
            this IEnumerable<TSource> source,
            Func<TSource, Option<TResult>> selector) =>
            source
                .Select(selector)
                .Choose();

        public static IObservable<T> Choose<T>(this IObservable<Option<T>> source) =>
            source
                .Where(s => s.HasValue)
                .Select(s => s.Value);

        public static IObservable<TResult> Choose<TSource, TResult>(
            this IObservable<TSource> source,
            Func<TSource, Option<TResult>> selector) =>
            source
                .Select(selector)
                .Choose();

        #endregion

        #region TryPick

        /// <summary>
        /// Stops at the first chooser result that has a value, and chooser is not called on later
        /// elements; when no result has a value the default of Option&lt;TResult&gt; is returned.
        /// </summary>
        public static Option<TResult> TryPick<TSource, TResult>(
            this IEnumerable<TSource> source,
            Func<TSource, Option<TResult>> chooser) =>
            source
                .Select(chooser)
                .FirstOrDefault(o => o.HasValue);

        /// <summary>
        /// Wait blocks the calling thread until a value with HasValue arrives or the source
        /// completes.
        /// </summary>
        public static Option<TResult> TryPick<TSource, TResult>(
            this IObservable<TSource> source,
            Func<TSource, Option<TResult>> chooser) =>
            source
                .Select(chooser)
                .FirstOrDefaultAsync(o => o.HasValue)
                .Wait();

        #endregion

        #region Pick

        /// <summary>
        /// Unlike TryPick, First throws InvalidOperationException when no element yields a value.
        /// </summary>
        public static TResult Pick<TSource, TResult>(
            this IEnumerable<TSource> source,
            Func<TSource, Option<TResult>> chooser) 
            => source
            .Choose(chooser)
            .First();

        /// <summary>
        /// FirstAsync().Wait() blocks until the first chosen value arrives and throws if the source
        /// completes without one.
        /// </summary>
        public static TResult Pick<TSource, TResult>(
            this IObservable<TSource> source,
            Func<TSource, Option<TResult>> chooser) 
            => source
            .Choose(chooser)
            .FirstAsync()
            .Wait();

        #endregion

        #region Interops

        #region To/From Null

        public static Option<T> ToOption<T>(this T? nullable)
            where T : struct
        {
            if (nullable == null)
            {
                return Option<T>.None;
            }

            return Option.Some(nullable.GetValueOrDefault());
        }

        public static T? ToNullable<T>(
            this Option<T> option)
            where T : struct
        {
            return option.HasValue
                ? (T?)option.Value 
                : (T?)null;
        }

        #endregion

        #region LINQ

        public static Option<TResult> Select<TSource, TResult>(
            this Option<TSource> source,
            Func<TSource, TResult> mapper) =>
            source.Map(mapper);

        public static Option<TResult> SelectMany<TSource, TResult>(
            this Option<TSource> option,
            Func<TSource, Option<TResult>> binder) =>
            option.Bind(binder);

        /// <summary>
        /// This overload lets a query with two from clauses compile; selector receives both t1 and
        /// t2 because the Map runs inside the Bind lambda, where t1 is still in scope.
        /// </summary>
        public static Option<T3> SelectMany<T1, T2, T3>(
            this Option<T1> option,
            Func<T1, Option<T2>> binder,
            Func<T1, T2, T3> selector) =>
            option
                .Bind(t1 => binder(t1)
                    .Map(t2 => selector(t1, t2)));

        #endregion

        #endregion
    }
}
