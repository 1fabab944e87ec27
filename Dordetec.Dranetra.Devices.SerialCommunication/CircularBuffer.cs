/*
 * Stores elements in a growable ring over one array, so both ends can be pushed and popped without
 * shifting elements except on resize. head marks the first element and Count the length; the
 * occupied slots run forward from head and may wrap past the array end to index 0, which is why
 * block copies are split into a right part (head to array end) and a left part from 0. A push that
 * would overflow the array copies everything into a larger one with head reset to 0. Every
 * mutation bumps operationId, which the nested enumerator checks to detect modification during
 * iteration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    public class CircularBuffer<T> : IParsingBuffer<T>
    {
        /// <summary>
        /// Walks the buffer by logical index through the indexer; it records operationId when
        /// created and throws from MoveNext or Reset once the buffer has changed since.
        /// </summary>
        private class Enumerator : IEnumerator<T>
        {
            private readonly long operationId;
            private readonly CircularBuffer<T> parent;
            private int index;

            public Enumerator(CircularBuffer<T> parent)
            {
                this.parent = parent;
                operationId = parent.operationId;
            }

            private void CheckConcurrentModification()
            {
                if (parent.operationId != operationId)
                {
                    throw new InvalidOperationException("The collection has been modified");
                }
            }

            public T Current { get; private set; }

            object IEnumerator.Current => Current;

            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                CheckConcurrentModification();
                if (index < parent.Count)
                {
                    Current = parent[index];
                    index++;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public void Reset()
            {
                CheckConcurrentModification();
                index = 0;
            }
        }

        /// <summary>
        /// Multiplier for capacity growth; it must be above 1, because a single-element push on a
        /// full buffer relies on the new array being larger.
        /// </summary>
        private readonly int increaseFactor;

        private T[] array;

        private int head;
        /// <summary>
        /// Bumped by every change, including indexer writes, and only compared for equality by
        /// enumerators.
        /// </summary>
        private long operationId;

        public int Count { get; private set; }

        private int Capacity => array.Length;
        /// <summary>
        /// Slot just past the last element; e.g. capacity 8, head 6 and Count 4 occupy slots 6, 7,
        /// 0 and 1, so Tail is 2.
        /// </summary>
        private int Tail => (head + Count)%Capacity;
        /// <summary>
        /// Slots from head to the array end; with head 6 of 8 this is 2, so AllInRightPart is false
        /// for Count 4.
        /// </summary>
        private int RightPartTotalCount => Capacity - head;
        private bool AllInRightPart => Count <= RightPartTotalCount;

        /// <summary>
        /// initialCapacity must be positive, since positions are taken modulo Capacity.
        /// </summary>
        public CircularBuffer(int initialCapacity = 4, int increaseFactor = 2)
        {
            array = new T[initialCapacity];
            this.increaseFactor = increaseFactor;
        }

        public T PopFront()
        {
            if (Count == 0)
            {
                throw new InvalidOperationException("Cannot pop while empty");
            }
            operationId++;
            T element = array[head];
            head = (head + 1)%Capacity;
            Count--;
            return element;
        }

        public void PushBack(T element)
        {
            operationId++;
            if (Count == Capacity)
            {
                IncreaseCapacityAndShift(increaseFactor*Capacity);
            }
            array[Tail] = element;
            Count++;
        }

        public void PushBack(T[] source, int sourceOffset, int sourceCount)
        {
            if (sourceCount == 0)
            {
                return;
            }
            operationId++;
            int newCount = Count + sourceCount;
            if (newCount > Capacity)
            {
                // At least newCount, so a large block fits after a single resize; after the shift
                // head is 0 and the free space after Tail is one contiguous run.
                IncreaseCapacityAndShift(Math.Max(increaseFactor*Capacity, newCount));

                Array.Copy(source, sourceOffset, array, Tail, sourceCount);
            }
            else if (Tail < head)
            {
                Array.Copy(source, sourceOffset, array, Tail, sourceCount);
            }
            else
            {
                // Data does not wrap, so the free space is the rest of the right part plus the
                // slots before head; a block larger than the first piece continues at index 0.
                int emptyInRightPart = RightPartTotalCount - Count;
                if (sourceCount <= emptyInRightPart)
                {
                    Array.Copy(source, sourceOffset, array, Tail, sourceCount);
                }
                else
                {
                    Array.Copy(source, sourceOffset, array, Tail, emptyInRightPart);
                    Array.Copy(source, sourceOffset + emptyInRightPart, array, 0, sourceCount - emptyInRightPart);
                }
            }
            Count += sourceCount;
        }

        public void Clear()
        {
            if (Count == 0)
            {
                return;
            }
            operationId++;
            head = 0;
            Count = 0;
        }

        public void DiscardFront(int elements)
        {
            if (elements == 0)
            {
                return;
            }
            if (elements > Count)
            {
                throw new ArgumentOutOfRangeException(string.Format("elements must be in: [0;{0}]; was: {1}", Count,
                                                                    elements));
            }
            operationId++;
            head = (head + elements)%Capacity;
            Count -= elements;
        }

        public void DiscardBack(int elements)
        {
            if (elements == 0)
            {
                return;
            }

            if (elements > Count)
            {
                throw new ArgumentOutOfRangeException(string.Format("elements must be in: [0;{0}]; was: {1}", Count,
                                                                    elements));
            }

            operationId++;
            // Only Count shrinks; head stays because removing from the back only shortens the run.
            Count -= elements;
        }

        public T this[int idx]
        {
            get
            {
                CheckIndex(idx);
                // Logical index idx maps to slot (head + idx) modulo Capacity; e.g. head 6 and idx
                // 3 with capacity 8 give slot 1.
                return array[(head + idx)%Capacity];
            }
            set
            {
                CheckIndex(idx);
                operationId++;
                array[(head + idx)%Capacity] = value;
            }
        }

        private void CheckIndex(int idx)
        {
            if (idx < 0 || idx >= Count)
            {
                throw new ArgumentOutOfRangeException(string.Format("idx must be in: [0;{0}); was: {1}", Count, idx));
            }
        }

        /// <summary>
        /// Copies the elements in logical order to the start of the new array, unwrapping the ring,
        /// which is why head becomes 0.
        /// </summary>
        private void IncreaseCapacityAndShift(int targetCapacity)
        {
            var newArray = new T[targetCapacity];
            CopyArray(newArray, 0);
            array = newArray;
            head = 0;
        }

        public void PopFront(T[] target, int targetOffset, int targetCount)
        {
            if (Count < targetCount)
            {
                throw new ArgumentOutOfRangeException(string.Format("Count={0} < targetCount={1}", Count, targetCount));
            }

            if (targetCount == 0)
            {
                return;
            }

            operationId++;
            // If the block ends before the array end one copy suffices; otherwise the rest is read
            // from index 0.
            if (targetCount <= RightPartTotalCount)
            {
                Array.Copy(array, head, target, targetOffset, targetCount);
            }
            else
            {
                Array.Copy(array, head, target, targetOffset, RightPartTotalCount);
                Array.Copy(array, 0, target, targetOffset + RightPartTotalCount, targetCount - RightPartTotalCount);
            }

            head = (head + targetCount)%Capacity;
            Count -= targetCount;
        }

        public T PopBack()
        {
            if (Count == 0)
            {
                throw new InvalidOperationException("The buffer is empty");
            }
            operationId++;
            Count--;
            return array[Tail];
        }

        public void PopBack(T[] target, int targetOffset, int targetCount)
        {
            if (Count < targetCount)
            {
                throw new ArgumentOutOfRangeException(string.Format("Count={0} < targetCount={1}", Count, targetCount));
            }

            if (targetCount == 0)
            {
                return;
            }

            operationId++;
            // The block taken is the last targetCount elements, in logical order; e.g. capacity 8,
            // head 6, Count 4 and targetCount 3 give offset 1 and slot 7, so one element is copied
            // before the wrap and two from slot 0.
            int firstElementOffset = Count - targetCount;
            int firstElementIdx = (head + firstElementOffset)%Capacity;
            int rightPartRemainingCount = Capacity - firstElementIdx;
            if (targetCount <= rightPartRemainingCount)
            {
                Array.Copy(array, firstElementIdx, target, targetOffset, targetCount);
            }
            else
            {
                Array.Copy(array, firstElementIdx, target, targetOffset, rightPartRemainingCount);
                Array.Copy(array, 0, target, targetOffset + rightPartRemainingCount, targetCount - rightPartRemainingCount);
            }

            Count -= targetCount;
        }

        public void PushFront(T element)
        {
            operationId++;

            if (Count == Capacity)
            {
                // On a full buffer the new element goes to slot 0 and the old elements are
                // unwrapped behind it starting at slot 1.
                var newArray = new T[Capacity*increaseFactor];
                newArray[0] = element;
                CopyArray(newArray, 1);
                head = 0;
                array = newArray;
            }
            else
            {
                head = head == 0 ? Capacity - 1 : head - 1;
                array[head] = element;
            }
            Count += 1;
        }

        public void PushFront(T[] source, int sourceOffset, int sourceCount)
        {
            if (sourceCount == 0)
            {
                return;
            }
            operationId++;
            int newCount = Count + sourceCount;

            if (newCount > Capacity)
            {
                // The new block is placed at 0 and the existing elements follow it, so the block
                // ends up in front in its original order.
                var newArray = new T[Math.Max(newCount, Capacity*increaseFactor)];
                Array.Copy(source, sourceOffset, newArray, 0, sourceCount);
                CopyArray(newArray, sourceCount);
                array = newArray;
                head = 0;
            }
            else if (sourceCount <= head)
            {
                int targetOffset;
                head = targetOffset = head - sourceCount;

                Array.Copy(source, sourceOffset, array, targetOffset, sourceCount);
                head = targetOffset;
            }
            else
            {
                // Otherwise the block wraps: its leading part fills the array end and the rest
                // fills slots 0 up to the old head; e.g. capacity 8, head 2, Count 1 and
                // sourceCount 5 put three elements in slots 5 to 7 and two in slots 0 and 1, and
                // head becomes 5.
                int numberOfElementsToFillAtHead = sourceCount - head;
                int targetOffset = Capacity - numberOfElementsToFillAtHead;
                Array.Copy(source, sourceOffset, array, targetOffset, numberOfElementsToFillAtHead);
                Array.Copy(source, sourceOffset + numberOfElementsToFillAtHead, array, 0, head);
                head = targetOffset;
            }
            Count += sourceCount;
        }

        /// <summary>
        /// Writes the current elements in logical order into target from targetOffset, splitting
        /// the copy when they wrap past the array end.
        /// </summary>
        private void CopyArray(T[] target, int targetOffset)
        {
            if (Count == 0)
            {
                return;
            }
            if (AllInRightPart)
            {
                Array.Copy(array, head, target, targetOffset, Count);
            }
            else
            {
                Array.Copy(array, head, target, targetOffset, RightPartTotalCount);
                Array.Copy(array, 0, target, targetOffset + RightPartTotalCount, Count - RightPartTotalCount);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
