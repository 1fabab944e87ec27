using System;
using System.Collections.Generic;

namespace Dordetec.Functional
{
    public static class SliceExtensions
    {
        /// <summary>Returns a contiguous section/slice of a given IReadOnlyList.</summary>
        /// <width>
        ///           [====count====)
        /// slice: [--------------------->
        /// 
        /// <para> start=0,</para>
        /// <para>-list---------------->]</para> 
        /// </width>
        /// <see cref="IEnumerable{T}.Take(int)"/>
        /// <see cref="IEnumerable{T}.Skip(int)"/>
        /// <param name="start">Starting index of the slice.</param>
        /// <param name="count">Amounts of elements in the slice, if omitted or null the slice goes until the end of the list.</param>
        public static IEnumerable<T> Slice<T>(
            this IReadOnlyList<T> list,
            Int32 start = 0,
            Int32? count = null)
        {
            // As an iterator, none of these checks run until the first MoveNext, not at the call.
            // An empty list throws even when count is 0.
            if (list.Count == 0)
            {
                throw new ArgumentException("Cannot slice empty lists.", nameof(list));
            }

            // start must be an existing index. With 3 elements, Slice(3, 0) throws even though it
            // would be empty.
            if (start < 0 || start >= list.Count)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(start), start,
                    $"{nameof(start)} must be in: [0; {list.Count}). Was: {start}.");
            }
                
            var count_ = count.GetValueOrDefault();
            if (count.HasValue)
            {
                Assert.GreaterOrEqual(count_, 0, nameof(count));   
                // For example, with 5 elements and start 2, count 3 yields indices 2, 3 and 4,
                // while count 4 throws.
                if (start + count_ > list.Count)
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(count), count,
                        $"{nameof(count)}: {count} is out of range for {nameof(start)}: {start} and list of length: {list.Count}.");
                }
            }
            else
            {
                // A null count takes the rest of the list: 5 elements from start 2 gives 3.
                count_ = list.Count - start;
            }

            for (var i = 0; i < count_; i++)
            {
                yield return list[start + i];
            }
        }
    }
}
