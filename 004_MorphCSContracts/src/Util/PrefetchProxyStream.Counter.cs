using System.Threading;

namespace Morph.CSContracts.Util
{
    public sealed partial class PrefetchProxyStream
    {
        /// <summary>
        /// The padded counter's operations: volatile read and write of the count, and its use as a try-lock
        /// (0 free, 1 taken).
        /// </summary>
        private partial struct ze
        {
            internal long lds()
            {
                return Volatile.Read(ref ldr);
            }

            internal void lds(long value)
            {
                Volatile.Write(ref ldr, value);
            }

            /// <summary>
            /// Takes the lock when it is free; false (without waiting) when another thread holds it.
            /// </summary>
            internal bool mdj()
            {
                return Interlocked.CompareExchange(ref ldr, 1, 0) == 0;
            }

            /// <summary>
            /// Releases the lock taken by mdj.
            /// </summary>
            internal void mdk()
            {
                Volatile.Write(ref ldr, 0);
            }
        }
    }
}
