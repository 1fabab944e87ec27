/*
 * Helpers that lazily take a run of list items and keep re-emitting an observable's newest value
 * on a fixed period.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.ControllerHost {
    static class Extensions {
        public static IEnumerable<T> Slice<T>(this IReadOnlyList<T> list, int start, int count) {
            // Indexing is deferred until enumeration, so an out-of-range start or count throws
            // only then.
            for (var i = 0; i < count; i++)
                yield return list[start + i];
        }

        public static IObservable<T> Refresh<T>(this IObservable<T> source, TimeSpan period) {
            // Each item emits at once, then every period; Switch drops the previous timer, so only
            // the newest item repeats.
            return source.Select(item => Observable.Timer(TimeSpan.Zero, period).Select(_ => item)).Switch();
        }
    }
}
