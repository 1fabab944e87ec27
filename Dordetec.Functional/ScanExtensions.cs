using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace Dordetec.Functional
{
    public static class ScanExtensions
    {
        /// <summary>Applies an accumulator function over a sequence.</summary>
        /// <seealso cref="Enumerable.Aggregate{TSource,TAccumulate}(IEnumerable{TSource},TAccumulate,Func{TAccumulate,TSource,TAccumulate})"/>
        /// <param name = "source">An IEnumerable of which to scan.</param>
        /// <param name = "seed">The initial accumulator value.</param>
        /// <param name = "transition">An accumulator function to be invoked on each element.</param>
        /// <param name = "emitSeed">Whether to emit the seed (true) or only emit transition results (false).</param>
        /// <typeparam name = "TSource">The type of the elements of <paramref name = "source">source</paramref>.</typeparam>
        /// <typeparam name = "TAccumulator">The type of the accumulator value.</typeparam>
        /// <returns>An IEnumerable containing the entire history of values.</returns>
        public static IEnumerable<TAccumulator> Scan<TSource, TAccumulator>(
            this IEnumerable<TSource> source,
            TAccumulator seed,
            Func<TAccumulator, TSource, TAccumulator> transition,
            bool emitSeed
        )
        {
            // acc is created per enumeration, so every enumeration of the result starts from
            // seed. For example, with [1, 2, 3], seed 0 and addition, this yields 1, 3, 6, or
            // 0, 1, 3, 6 when emitSeed is true.
            var rest = Enumerable.Repeat(seed, 1).SelectMany(_ =>
            {
                var acc = seed;
                return source.Select(item =>
                {
                    acc = transition(acc, item);
                    return acc;
                });
            });

            return emitSeed
                ? rest.StartWith(seed)
                : rest;
        }

        /// <summary>
        /// Without a seed, the first element is emitted unchanged and transition never sees it. An
        /// empty source yields nothing. For example, [1, 2, 3] with addition yields 1, 3, 6.
        /// </summary>
        public static IEnumerable<T> Scan<T>(this IEnumerable<T> source, Func<T, T, T> transition)
        {
            using (var enumerator = source.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    yield break;
                }
                var acc = enumerator.Current;
                yield return acc;
                while (enumerator.MoveNext())
                {
                    acc = transition(acc, enumerator.Current);
                    yield return acc;
                }
            }
        }

        /// <summary>Applies an accumulator function over an observable sequence.</summary> 
        /// <seealso cref="Observable.Aggregate{TSource,TAccumulate}(IObservable{TSource},TAccumulate,Func{TAccumulate,TSource,TAccumulate})"/>
        /// <param name = "source">An observable sequence of which to scan.</param>
        /// <param name = "seed">The initial accumulator value.</param>
        /// <param name = "transition">An accumulator function to be invoked on each element.</param>
        /// <param name = "emitSeed">Whether to emit the seed (true) or only emit transition results (false).</param>
        /// <typeparam name = "TSource">The type of the elements of <paramref name = "source">source</paramref>.</typeparam>
        /// <typeparam name = "TAccumulator">The type of the accumulator value.</typeparam>
        /// <returns>An observable sequence containing accumulated values.</returns> 
        public static IObservable<TAccumulator> Scan<TSource, TAccumulator>(
            this IObservable<TSource> source,
            TAccumulator seed,
            Func<TAccumulator, TSource, TAccumulator> transition,
            bool emitSeed
        )
        {
            // Rx Scan keeps its state per subscription and never emits the seed itself. StartWith
            // prepends the seed on every subscription when emitSeed is true.
            var rest = source.Scan(seed, transition);
            return emitSeed
                ? rest.StartWith(seed)
                : rest;
        }
    }
}
