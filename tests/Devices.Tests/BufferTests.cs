/*
 * Tests CircularBuffer. It checks that order is kept when contents wrap past the array end and
 * when the buffer grows, and that block pushes and pops split correctly at the array end. It also
 * checks that the buffer rejects counts or indices beyond what it holds, an enumerator used after
 * a change, and a pop when empty. The two size-limited wrappers are tested too: one keeps the
 * newest items by dropping from the front, the other keeps the oldest by dropping from the back.
 */
using System;
using System.Linq;
using Dordetec.Dranetra.Devices.SerialCommunication;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Xunit;

namespace Devices.Tests
{
    public class CircularBufferTests
    {
        /// <summary>
        /// Pushing three items and then discarding them moves the head to slot 3 while the buffer
        /// is empty, so the next three pushes wrap.
        /// </summary>
        private static CircularBuffer<int> Wrapped()
        {
            // Capacity 4 with head at 3: contents 1,2,3 occupy slots 3,0,1.
            var buffer = new CircularBuffer<int>(4, 2);
            buffer.PushBack(new[] { 9, 9, 9 });
            buffer.DiscardFront(3);
            buffer.PushBack(new[] { 1, 2, 3 });
            return buffer;
        }

        [Fact]
        public void KeepsOrderAcrossWrapAndGrowth()
        {
            var buffer = Wrapped();
            Assert.Equal(new[] { 1, 2, 3 }, buffer);
            buffer.PushBack(4);
            // Four items plus two more exceed capacity 4, so the buffer must grow and unroll the
            // wrapped part in order.
            buffer.PushBack(new[] { 5, 6 }); // grows
            buffer.PushFront(0);
            Assert.Equal(Enumerable.Range(0, 7), buffer);
            // PopBack takes the newest item (6) and PopFront the oldest (0), leaving 1 through 5.
            Assert.Equal(6, buffer.PopBack());
            Assert.Equal(0, buffer.PopFront());
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, buffer);
        }

        [Fact]
        public void BlockOperationsSplitAtTheArrayEnd()
        {
            // A block PopBack returns its items in front-to-back order (1,2,3), not reversed, even
            // though they span slots 3, 0 and 1.
            Assert.Equal(new[] { 1, 2, 3 }, Wrapped().PopBack(3));

            var buffer = new CircularBuffer<int>(4, 2);
            // After discarding the 9, the head sits at slot 1 holding 1, so three items pushed in
            // front must wrap backwards past slot 0.
            buffer.PushBack(new[] { 9, 1 });
            buffer.DiscardFront(1);
            buffer.PushFront(new[] { -2, -1, 0 }); // -2,-1 go to the array end, 0 to slot 0
            Assert.Equal(new[] { -2, -1, 0, 1 }, buffer);
            Assert.Equal(new[] { -2, -1, 0 }, buffer.PopFront(3));
            Assert.Equal(new[] { 1 }, buffer);
        }

        [Fact]
        public void RejectsWhatItDoesNotHold()
        {
            var buffer = Wrapped();
            // The buffer holds three items: a count of 4 and index 3 are both one past the end.
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer.DiscardFront(4));
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer[3]);
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer.PopFront(4));
            var enumerator = buffer.GetEnumerator();
            // Changing the buffer after the enumerator has started makes its next MoveNext throw.
            enumerator.MoveNext();
            buffer.PushBack(4);
            Assert.Throws<InvalidOperationException>(() => enumerator.MoveNext());
            buffer.Clear();
            // Popping from an empty buffer throws InvalidOperationException, not the range
            // exception thrown for bad counts.
            Assert.Throws<InvalidOperationException>(() => buffer.PopFront());
        }
    }

    public class DiscardingBufferTests
    {
        [Fact]
        public void FrontDiscardingKeepsTheNewest()
        {
            // Limit 4: whatever goes past it is dropped from the front, so the newest items stay.
            var buffer = new FrontDiscardingBuffer<int>(new CircularBuffer<int>(), 4);
            buffer.PushBack(new[] { 1, 2, 3 });
            buffer.PushBack(new[] { 4, 5 });
            Assert.Equal(new[] { 2, 3, 4, 5 }, buffer);
            buffer.PushBack(6);
            Assert.Equal(new[] { 3, 4, 5, 6 }, buffer);
            // A block of six, longer than the limit, keeps only its last four.
            buffer.PushBack(new[] { 7, 8, 9, 10, 11, 12 });
            Assert.Equal(new[] { 9, 10, 11, 12 }, buffer);
            buffer.DiscardFront(2);
            // Front discarding also applies to PushFront: 1,2,3 in front of 11,12 makes five
            // items, and the front 1 is dropped.
            buffer.PushFront(new[] { 1, 2, 3 });
            Assert.Equal(new[] { 2, 3, 11, 12 }, buffer);
        }

        [Fact]
        public void BackDiscardingKeepsTheOldest()
        {
            // Limit 4, dropping from the back: pushing 1 to 5 keeps 1 to 4.
            var buffer = new BackDiscardingBuffer<int>(new CircularBuffer<int>(), 4);
            buffer.PushBack(new[] { 1, 2, 3 });
            buffer.PushBack(new[] { 4, 5 });
            Assert.Equal(new[] { 1, 2, 3, 4 }, buffer);
            // Pushing 0 in front of four items drops the back item 4.
            buffer.PushFront(0);
            Assert.Equal(new[] { 0, 1, 2, 3 }, buffer);
            // 7 to 11 in front of 0 to 3 gives nine items, and only the first four are kept.
            buffer.PushFront(new[] { 7, 8, 9, 10, 11 });
            Assert.Equal(new[] { 7, 8, 9, 10 }, buffer);
        }
    }
}
