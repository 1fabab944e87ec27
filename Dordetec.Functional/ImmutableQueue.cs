using System;
using System.Collections.Generic;

namespace Dordetec.Functional
{
    /// <summary>
    /// A persistent first-in first-out queue kept as two linked lists: front holds the oldest item
    /// first, back holds the newest item first and is reversed into front when front runs out.
    /// </summary>
    public sealed class ImmutableQueue<T>
    {
        public static class Empty
        {
            public static readonly ImmutableQueue<T> Instance = new ImmutableQueue<T>(null, null);
        }

        sealed class Node
        {
            public readonly T Value;
            public readonly Node Next;

            public Node(T value, Node next)
            {
                Value = value;
                Next = next;
            }
        }

        // front is null only when the whole queue is empty.
        readonly Node front;
        readonly Node back;

        ImmutableQueue(Node front, Node back)
        {
            this.front = front;
            this.back = back;
        }

        public ImmutableQueue<T> Enqueue(T item) =>
            front == null
                ? new ImmutableQueue<T>(new Node(item, null), null)
                : new ImmutableQueue<T>(front, new Node(item, back));

        /// <summary>
        /// Removes items from the head for as long as the predicate holds for the oldest one.
        /// </summary>
        public ImmutableQueue<T> DequeueWhile(Func<T, bool> predicate)
        {
            var queue = this;
            while (queue.front != null && predicate(queue.front.Value))
                queue = queue.Dequeue();
            return queue;
        }

        /// <summary>
        /// Yields every item once, in no defined order.
        /// </summary>
        public IEnumerable<T> EnumerateWithoutOrder()
        {
            for (var node = front; node != null; node = node.Next)
                yield return node.Value;
            for (var node = back; node != null; node = node.Next)
                yield return node.Value;
        }

        ImmutableQueue<T> Dequeue()
        {
            if (front.Next != null)
                return new ImmutableQueue<T>(front.Next, back);

            Node reversed = null;
            for (var node = back; node != null; node = node.Next)
                reversed = new Node(node.Value, reversed);
            return new ImmutableQueue<T>(reversed, null);
        }
    }
}
