/*
 * Caps an inner parsing buffer at MaxSize by dropping elements at its back. Pushes to the back are
 * cut short or ignored once the buffer is full, while pushes to the front first make room by
 * discarding from the back.
 */
using System;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    public class BackDiscardingBuffer<T> : DiscardingBuffer<T>
    {
        public BackDiscardingBuffer(IParsingBuffer<T> inner, int maxSize) : base(inner, maxSize)
        {
        }

        public override void PushBack(T element)
        {
            if (Inner.Count < MaxSize)
            {
                Inner.PushBack(element);
            }
        }

        public override void PushBack(T[] source, int sourceOffset, int sourceCount)
        {
            // When Inner already holds MaxSize elements this is zero and nothing is added; e.g.
            // MaxSize 10, Count 7 and sourceCount 5 give 3, so the last two source elements are
            // dropped.
            var pushedElements = Math.Min(sourceCount, MaxSize - Inner.Count);
            Inner.PushBack(source, sourceOffset, pushedElements);
        }

        public override void PushFront(T element)
        {
            if (Inner.Count == MaxSize)
            {
                Inner.DiscardBack(1);
            }

            Inner.PushFront(element);
        }

        public override void PushFront(T[] source, int sourceOffset, int sourceCount)
        {
            // A block at least MaxSize long replaces the whole content with its first MaxSize
            // elements.
            if (sourceCount >= MaxSize)
            {
                Inner.Clear();
                Inner.PushFront(source, sourceOffset, MaxSize);
                return;
            }

            var newCount = sourceCount + Inner.Count;

            if (newCount > MaxSize)
            {
                Inner.DiscardBack(newCount - MaxSize);
            }

            Inner.PushFront(source, sourceOffset, sourceCount);
        }
    }
}
