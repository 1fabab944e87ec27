/*
 * Caps an inner parsing buffer at MaxSize by dropping elements at its front. Pushes to the back
 * evict from the front to make room, while pushes to the front are cut short or ignored once the
 * buffer is full, the mirror of the back-discarding variant.
 */
using System;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    public class FrontDiscardingBuffer<T> : DiscardingBuffer<T>
    {
        public FrontDiscardingBuffer(IParsingBuffer<T> inner, int maxSize) : base(inner, maxSize)
        {
        }

        public override void PushBack(T element)
        {
            if (Inner.Count == MaxSize)
            {
                Inner.DiscardFront(1);
            }

            Inner.PushBack(element);
        }

        public override void PushBack(T[] source, int sourceOffset, int sourceCount)
        {
            if (sourceCount == 0)
            {
                return;
            }

            if (sourceCount >= MaxSize)
            {
                Inner.Clear();
                // Only the last MaxSize source elements are kept; e.g. MaxSize 4 and 10 elements
                // at offset 0 keep elements 6 to 9.
                Inner.PushBack(source, sourceOffset + sourceCount - MaxSize, MaxSize);
                return;
            }

            var newCount = Inner.Count + sourceCount;

            if (newCount > MaxSize)
            {
                Inner.DiscardFront(newCount - MaxSize);
            }

            Inner.PushBack(source, sourceOffset, sourceCount);
        }

        public override void PushFront(T element)
        {
            if (Inner.Count < MaxSize)
            {
                Inner.PushFront(element);
            }
        }

        public override void PushFront(T[] source, int sourceOffset, int sourceCount)
        {
            var pushedElements = Math.Min(sourceCount, MaxSize - Inner.Count);
            // The elements kept are those nearest the existing front, that is, the end of the
            // source block.
            Inner.PushFront(source, sourceOffset + sourceCount - pushedElements, pushedElements);
        }
    }
}
