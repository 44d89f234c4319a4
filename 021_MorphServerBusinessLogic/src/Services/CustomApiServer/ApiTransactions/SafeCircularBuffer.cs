/*
 * Wraps CircularBuffer in a lock so pushes, purges and reads from several threads do not
 * interleave. Capacity is fixed at construction. Purge swaps in a new empty buffer of the same
 * size, and GetAll returns an array.
 */
using Morph.CSContracts.Util;
using System;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions
{
    public class SafeCircularBuffer<T>
    {
        private readonly int _size;
        private CircularBuffer<T> _buf;

        private object _lock = new object();

        public SafeCircularBuffer(int size)
        {
            _size = size;
            _buf = new CircularBuffer<T>(size);
        }

        public SafeCircularBuffer<T> Push(T request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            lock (_lock)
            {
                _buf.PushFront(request);
            }

            // Returns itself so pushes can be chained.
            return this;
        }


        public void Purge()
        {
            lock (this._lock)
            {
                _buf = new CircularBuffer<T>(_size);
            }
        }


        public T[] GetAll()
        {
            lock (_lock)
            {
                return _buf.IsEmpty ? new T[0] : _buf.ToArray();
            }
        }
    }
}
