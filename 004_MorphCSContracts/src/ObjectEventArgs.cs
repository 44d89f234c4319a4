/*
 * Event argument types that carry a single payload, plus an exception that wraps a failure to open
 * a file.
 */
using System;

namespace Morph.CSContracts
{
    public class ObjectEventArgs : EventArgs
    {
        private object _object;

        public ObjectEventArgs(object obj)
        {
            ObjectEventArgs_Set(obj);
        }

        public object Object
        {
            get { return _object; }
        }

        private void ObjectEventArgs_Set(object obj)
        {
            _object = obj;
        }
    }

    /// <summary>
    /// Unlike the untyped class, this payload can be replaced after construction through the Object
    /// setter.
    /// </summary>
    public class ObjectEventArgs<T> : EventArgs
    {
        private T _object;

        public ObjectEventArgs(T obj)
        {
            Object = obj;
        }

        public T Object
        {
            get { return _object; }
            set { _object = value; }
        }
    }

    public class OpenFileException : Exception
    {
        /// <summary>
        /// inner must not be null, because its Message is read while this message is built. For
        /// example, an inner message of "Access denied." gives "Failed to open file. Access
        /// denied."
        /// </summary>
        public OpenFileException(Exception inner)
            : base("Failed to open file. " + inner.Message, inner)
        {
        }
    }
}
