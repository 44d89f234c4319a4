/*
 * Immutable pairing of a reference-type value with the DateTime it is stamped with.
 */
namespace Morph.Server.BusinessLogic.Model
{
    using System;

    public class Timestamed<T> where T : class
    {
        public Timestamed(DateTime timestamp, T value)
        {
            Timestamp = timestamp;
            Value = value;
        }

        public DateTime Timestamp { get; }

        public T Value { get; }
    }
}
