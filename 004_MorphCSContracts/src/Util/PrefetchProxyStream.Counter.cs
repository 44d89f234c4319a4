using System.Threading;

namespace Morph.CSContracts.Util
{
    public sealed partial class PrefetchProxyStream
    {
        /// <summary>
        /// The padded counter's operations: volatile read and write of the count, and its use as a try-lock
        /// (0 free, 1 taken).
        /// </summary>
        private partial struct PaddedCounter
        {
            internal long Read()
            {
                return Volatile.Read(ref Value);
            }

            internal void Write(long value)
            {
                Volatile.Write(ref Value, value);
            }

            /// <summary>
            /// Takes the lock when it is free; false (without waiting) when another thread holds it.
            /// </summary>
            internal bool TryLock()
            {
                return Interlocked.CompareExchange(ref Value, 1, 0) == 0;
            }

            /// <summary>
            /// Releases the lock taken by TryLock.
            /// </summary>
            internal void Unlock()
            {
                Volatile.Write(ref Value, 0);
            }
        }
    }
}
