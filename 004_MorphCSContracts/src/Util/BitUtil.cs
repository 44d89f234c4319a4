using System;
using System.Buffers.Binary;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Bit operations of the hash functions (MurMurHash3).
    /// </summary>
    public static class BitUtil
    {
        /// <summary>
        /// The 64 bits of value rotated left by count places.
        /// </summary>
        public static ulong RotateLeft_64(ulong value, int count)
        {
            return (value << count) | (value >> (64 - count));
        }

        /// <summary>
        /// The 8 bytes at offset read as one little-endian number, the order MurMurHash3 reads its blocks in on
        /// every platform.
        /// </summary>
        public static ulong GetUInt64(byte[] data, int offset)
        {
            return BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(offset, 8));
        }
    }
}
