/*
 * Base for size-capped wrappers around an inner parsing buffer. All reads, pops, discards, Clear
 * and enumeration pass straight to Inner, so Count always equals the inner count. The four push
 * methods are left to subclasses, which decide which end loses elements once MaxSize is reached.
 */
using System.Collections;
using System.Collections.Generic;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    public abstract class DiscardingBuffer<T> : IParsingBuffer<T>
    {
        protected IParsingBuffer<T> Inner { get; }

        /// <summary>
        /// Upper bound on Inner.Count kept by the subclass pushes; elements already in Inner when
        /// it is wrapped are not trimmed.
        /// </summary>
        public int MaxSize { get; }

        protected DiscardingBuffer(IParsingBuffer<T> inner, int maxSize)
        {
            Inner = inner;
            MaxSize = maxSize;
        }

        public abstract void PushBack(T element);
        public abstract void PushBack(T[] source, int sourceOffset, int sourceCount);
        public abstract void PushFront(T element);
        public abstract void PushFront(T[] source, int sourceOffset, int sourceCount);

        public int Count => Inner.Count;

        public T this[int idx]
        {
            // Indexer writes replace an element in place, so they never change the count and need
            // no capping.
            get { return Inner[idx]; }
            set { Inner[idx] = value; }
        }

        public T PopFront()
        {
            return Inner.PopFront();
        }

        public void PopFront(T[] target, int targetOffset, int targetCount)
        {
            Inner.PopFront(target, targetOffset, targetCount);
        }

        public T PopBack()
        {
            return Inner.PopBack();
        }

        public void PopBack(T[] target, int targetOffset, int targetCount)
        {
            Inner.PopBack(target, targetOffset, targetCount);
        }

        public void Clear()
        {
            Inner.Clear();
        }

        public void DiscardFront(int elements)
        {
            Inner.DiscardFront(elements);
        }

        public void DiscardBack(int elements)
        {
            Inner.DiscardBack(elements);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Inner.GetEnumerator();
        }
    }
}
