/*
 * Lazily generates stepped integer sequences that include or exclude the end bound, counting up
 * for a positive step and down for a negative one. For example, Inclusive(1, 7, 3) yields 1, 4, 7,
 * while Exclusive(1, 7, 3) yields 1, 4.
 */
using static System.FormattableString;
using System;
using System.Collections.Generic;

namespace Dordetec.Functional
{
    public static class Range
    {
        public static IEnumerable<int> Inclusive(
            Int32 start,
            Int32 end,
            Int32 step = 1)
        {
            // Because this is an iterator, the step check runs on first enumeration, not at call
            // time.
            Assert.NonZero(step, nameof(step));
                
            if (step > 0)
            {
                // A long counter lets the final increment pass int.MaxValue without wrapping, so
                // Inclusive(int.MaxValue - 1, int.MaxValue) stops after two values.
                for (long i = start; i <= end; i += step)
                    yield return (int)i;
            }
            else
            {
                for (long i = start; i >= end; i += step)
                    yield return (int)i;
            }                
        }

        public static IEnumerable<int> Exclusive(
            Int32 start,
            Int32 end,
            Int32 step = 1)
        {
            Assert.NonZero(step, nameof(step));

            if (step > 0)
            {
                for (var i = start; i < end; i += step)
                    yield return i;
            }
            else
            {
                for (var i = start; i > end; i += step)
                    yield return i;
            }
        }
    }
}
