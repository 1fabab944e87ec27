/*
 * Splits a stream into successive byte chunks of at most bufferSize, either as an observable that
 * reads asynchronously or as a lazy enumerable that reads synchronously. Both allocate a fresh
 * buffer per read, so earlier chunks stay valid, and both stop only when a read returns zero
 * bytes. Reading advances the stream's own position, so a second enumeration or subscription
 * continues from where the last one stopped instead of restarting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Dordetec.Functional
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads chunks as IEnumerable of bytes from the stream. Close to ToEnumerable.
        /// Source: http://stackoverflow.com/questions/4015324/net-binaryreader-readbyte-and-eof
        /// </summary>
        public static IObservable<IEnumerable<byte>> ToObservable(
            this Stream stream,
            Int32 bufferSize)
        {
            // This method is not an iterator, so the check runs at call time.
            Assert.GreaterOrEqual(bufferSize, 1, nameof(bufferSize));
            // Repeat resubscribes to the single-read FromAsync after each read completes, giving
            // one chunk per read until TakeWhile sees a zero-byte read.
            return
                Observable
                    .Repeat(
                        // Capture operation.
                        Observable
                            .FromAsync(
                                async token =>
                                {
                                    var buffer = new byte[bufferSize];
                                    var amountRead = await stream
                                        .ReadAsync(buffer, offset: 0, count: bufferSize, cancellationToken: token)
                                        .ConfigureAwait(continueOnCapturedContext: false);

                                    // A short read does not mean end of stream; the chunk is
                                    // trimmed to the bytes read with Take, and reading continues.
                                    var result =
                                        amountRead < bufferSize
                                        ? buffer.Take(amountRead)
                                        : (IEnumerable<byte>)buffer;

                                    return Tuple.Create(amountRead, result);
                                },
                                CurrentThreadScheduler.Instance))
                    .TakeWhile(t => t.Item1 > 0)
                    .Select(t => t.Item2);
        }

        /// <summary>
        /// Reads chunks as IEnumerable of bytes from the stream. Close to ToObservable.
        /// </summary>
        public static IEnumerable<IEnumerable<byte>> ToEnumerable(
            this Stream stream,
            Int32 bufferSize)
        {
            // This method is an iterator, so the check is deferred until enumeration starts.
            Assert.GreaterOrEqual(bufferSize, 1, nameof(bufferSize));
            while (true)
            {
                var buffer = new byte[bufferSize];
                var read = stream.Read(buffer, 0, bufferSize);
                if (read == 0)
                {
                    yield break;
                }
                // A full read returns the array itself, while a partial read is wrapped with Take
                // so callers see only the filled bytes.
                if (read == bufferSize)
                {
                    yield return buffer;
                    continue;
                }
                yield return buffer.Take(read);
            }
        }
    }
}
