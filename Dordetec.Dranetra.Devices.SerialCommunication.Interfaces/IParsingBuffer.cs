using System.Collections.Generic;

namespace Dordetec.Dranetra.Devices.SerialCommunication.Interfaces
{
    public interface IParsingBuffer<T> : IReadOnlyList<T>
    {
        /// <summary>
        /// Get or sets element at idx position in buffer. Position is calculated from front.
        /// </summary>
        /// <param name="idx">Position in buffer. 0 - first element from, (Count - 1) or -1 - last element from front of buffer </param>
        new T this[int idx] { get; set; }

        /// <summary>
        /// Pops the element from front of buffer.
        /// </summary>
        /// <returns>Popped element</returns>
        T PopFront();

        /// <summary>
        /// Pops elements from front of buffer into target.
        /// </summary>
        /// <param name="target">Target array.</param>
        /// <param name="targetOffset">Starting index in target array.</param>
        /// <param name="targetCount">Maximum count of elements to remove from buffer</param>
        void PopFront(T[] target, int targetOffset, int targetCount);

        /// <summary>
        /// Pushes element at back of buffer.
        /// </summary>
        /// <param name="element"> element to push at back of buffer.</param>
        void PushBack(T element);

        /// <summary>
        /// Pushes elements from source array at back of buffer.
        /// </summary>
        /// <param name="source">Source array</param>
        /// <param name="sourceOffset">Starting index in source array.</param>
        /// <param name="sourceCount">Maximum amount of elements to push at back of buffer, -1 pushes all elements</param>
        void PushBack(T[] source, int sourceOffset, int sourceCount);

        /// <summary>
        /// Pops element from back of buffer. If buffer is empty behaviour depends of implementation.
        /// </summary>
        T PopBack();
        /// <summary>
        /// Pops elements from back of buffer into target.
        /// </summary>
        /// <param name="target">Target array.</param>
        /// <param name="targetOffset">Starting index in target array.</param>
        /// <param name="targetCount">Maximum count of elements to remove from buffer</param>
        void PopBack(T[] target, int targetOffset, int targetCount);

        /// <summary>
        /// Pushes element at front of buffer.
        /// </summary>
        void PushFront(T element);

        /// <summary>
        /// Pushes elements from source array at front of buffer.
        /// </summary>
        /// <param name="source">Source array</param>
        /// <param name="sourceOffset">Starting index in source array.</param>
        /// <param name="sourceCount">Maximum amount of elements to push at front of buffer, -1 pushes all elements</param>
        void PushFront(T[] source, int sourceOffset, int sourceCount);

        /// <summary>
        /// Removes all elements from buffer.
        /// </summary>
        void Clear();
        
        /// <summary>
        /// Discards elements from front of buffer. 
        /// </summary>
        /// <param name="elements">Count of elements to discard</param>
        void DiscardFront(int elements);

        /// <summary>
        /// Discards elements from back of buffer.
        /// </summary>
        /// <param name="elements">Count of elements to discard</param>
        void DiscardBack(int elements);
    }

    public static class ParsingBufferExtensions
    {
        /// <summary>
        /// Whole-array push; a null array throws on reading Length before the buffer is touched.
        /// </summary>
        public static void PushFront<T>(this IParsingBuffer<T> buffer, T[] array)
        {
            buffer.PushFront(array, 0, array.Length);
        }

        public static void PushBack<T>(this IParsingBuffer<T> buffer, T[] array)
        {
            buffer.PushBack(array, 0, array.Length);
        }

        /// <summary>
        /// The returned array always has length count, even if the buffer held fewer elements,
        /// because the buffer's own overload treats count only as a maximum; with count 3 and 1
        /// element, the last 2 slots stay default.
        /// </summary>
        public static T[] PopFront<T>(this IParsingBuffer<T> buffer, int count)
        {
            var arr = new T[count];
            buffer.PopFront(arr, 0, count);
            return arr;
        }

        /// <summary>
        /// Same sizing rule as PopFront: a short buffer leaves default values at the end of the
        /// array.
        /// </summary>
        public static T[] PopBack<T>(this IParsingBuffer<T> buffer, int count)
        {
            var arr = new T[count];
            buffer.PopBack(arr, 0, count);
            return arr;
        }
    }
}
