using System;
using System.Collections;
using System.Collections.Generic;

namespace Morph.Server.BusinessLogic
{
    /// <summary>
    /// Fixed-capacity ring of items, front to back. Pushing onto a full buffer drops the item at
    /// the other end. Not thread-safe: callers lock around it.
    /// </summary>
    public class CircularBuffer<T> : IEnumerable<T>
    {
        private readonly T[] _items;

        // Index of the front item, and the number of items held.
        private int _start;
        private int _count;

        public CircularBuffer(int capacity)
        {
            if (capacity < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity), "Circular buffer capacity must be positive.");
            }

            _items = new T[capacity];
        }

        public int Capacity => _items.Length;

        public int Size => _count;

        public bool IsEmpty => _count == 0;

        public bool IsFull => _count == _items.Length;

        /// <summary>
        /// Adds an item after the back; when full, the front item is dropped.
        /// </summary>
        public void PushBack(T item)
        {
            if (IsFull)
            {
                _items[_start] = item;
                _start = (_start + 1) % _items.Length;
            }
            else
            {
                _items[(_start + _count) % _items.Length] = item;
                _count++;
            }
        }

        /// <summary>
        /// Adds an item before the front; when full, the back item is dropped.
        /// </summary>
        public void PushFront(T item)
        {
            _start = (_start + _items.Length - 1) % _items.Length;
            _items[_start] = item;
            if (!IsFull)
            {
                _count++;
            }
        }

        /// <summary>
        /// The items from front to back, as a new array.
        /// </summary>
        public T[] ToArray()
        {
            var result = new T[_count];
            for (var i = 0; i < _count; i++)
            {
                result[i] = _items[(_start + i) % _items.Length];
            }

            return result;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i < _count; i++)
            {
                yield return _items[(_start + i) % _items.Length];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
