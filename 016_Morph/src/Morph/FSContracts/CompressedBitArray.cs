using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// A finished vector of non-negative ints packed at a fixed bit width into 64-bit words, the
    /// row index of a compressed column into its vocabulary. Entry i starts at bit i * BitWidth;
    /// an entry may span two words. An F# record: equality and ordering are structural, and
    /// ordering goes by Length, CountUL, BitWidthUL and Mask (CompressedBitArrayComparer).
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Length = {Length}, BitWidth = {BitWidth}")]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CompressedBitArray : IColumnVector, IEquatable<CompressedBitArray>, IStructuralEquatable, IComparable<CompressedBitArray>, IComparable, IStructuralComparable
    {
        internal readonly ulong[] rs;
        internal readonly int rt;
        internal readonly int ru;
        internal readonly ulong rv;
        internal readonly ulong rw;
        internal readonly ulong rx;

        public CompressedBitArray(ulong[] array, int bitWidth, int length, ulong countUL, ulong bitWidthUL, ulong mask)
        {
            rs = array;
            rt = bitWidth;
            ru = length;
            rv = countUL;
            rw = bitWidthUL;
            rx = mask;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public ulong[] Array => rs;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int BitWidth => rt;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int Length => ru;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public ulong CountUL => rv;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public ulong BitWidthUL => rw;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public ulong Mask => rx;

        /// <summary>The entry at index, as item gives it.</summary>
        public int this[int index] => item(index, this);

        /// <summary>The entry at index, as item gives it.</summary>
        public int GetInt32(int index) => item(index, this);

        /// <summary>The packed value stored for the row, as item gives it.</summary>
        public int GetValueFromRow(int row) => item(row, this);

        internal ulong _get(int index) => (ulong)item(index, this);

        /// <summary>
        /// The fewest bits that hold every value up to maxInt, at least 1: 1 gives 1, 5 gives 3
        /// and 8 gives 4.
        /// </summary>
        internal static int BitWidthFor(int maxInt) => maxInt <= 1 ? 1 : (int)Math.Floor(Math.Log(maxInt) / BitUtils.Log2) + 1;

        /// <summary>Packs count values (each below 2^bitWidth) given by value(i).</summary>
        internal static CompressedBitArray Pack(int count, int bitWidth, Func<int, int> value)
        {
            var words = new ulong[(int)(((long)count * bitWidth + 63) >> 6)];
            long bit = 0;
            for (int i = 0; i < count; i++, bit += bitWidth)
            {
                ulong v = unchecked((ulong)(uint)value(i));
                int word = (int)(bit >> 6);
                int offset = (int)(bit & 63);
                words[word] |= v << offset;
                int spill = offset + bitWidth - 64;
                if (spill > 0)
                {
                    words[word + 1] |= v >> (bitWidth - spill);
                }
            }
            return create(words, bitWidth, count);
        }

        internal ulong[] data => rs;
        internal int bitWidth => rt;
        internal ulong mask => rx;
        internal ulong lengthAsUInt64 => rv;
        internal ulong bitWidthAsUInt64 => rw;

        /// <summary>
        /// Wraps packed words holding count entries of bitWidth bits; the mask keeps the low
        /// bitWidth bits (all 64 for width 64).
        /// </summary>
        public static CompressedBitArray create(ulong[] data, int bitWidth, int count)
        {
            ulong mask = bitWidth >= 64 ? ulong.MaxValue : (1UL << bitWidth) - 1UL;
            return new CompressedBitArray(data, bitWidth, count, (ulong)count, (ulong)bitWidth, mask);
        }

        /// <summary>
        /// The entry at index; an index outside 0..Length-1 throws IndexOutOfRangeException.
        /// </summary>
        public static int item(int index, CompressedBitArray vector)
        {
            ulong cuIndex = unchecked((ulong)index);
            if (cuIndex >= vector.rv)
                throw new IndexOutOfRangeException();
            ulong totalBits = cuIndex * vector.rw;
            int offset = unchecked((int)(totalBits & 63UL));
            int word = unchecked((int)(totalBits >> 6));
            int rest = 64 - offset;
            if (vector.rt > rest)
            {
                ulong lo = vector.rs[word] >> offset;
                ulong hi = vector.rs[word + 1] & ((1UL << (vector.rt - rest)) - 1UL);
                return unchecked((int)(lo | (hi << rest)));
            }
            return unchecked((int)((vector.rs[word] >> offset) & vector.rx));
        }

        public bool Equals(CompressedBitArray obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (obj is null) return false;
            if (rt != obj.rt || ru != obj.ru || rv != obj.rv || rw != obj.rw || rx != obj.rx) return false;
            if (ReferenceEquals(rs, obj.rs)) return true;
            if (rs is null || obj.rs is null || rs.Length != obj.rs.Length) return false;
            return rs.AsSpan().SequenceEqual(obj.rs);
        }

        public override bool Equals(object obj) => Equals(obj as CompressedBitArray);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as CompressedBitArray);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (rx.GetHashCode() + ((num << 6) + (num >> 2)));
            num = -1640531527 + (rw.GetHashCode() + ((num << 6) + (num >> 2)));
            num = -1640531527 + (rv.GetHashCode() + ((num << 6) + (num >> 2)));
            num = -1640531527 + (ru + ((num << 6) + (num >> 2)));
            num = -1640531527 + (rt + ((num << 6) + (num >> 2)));
            int arrayHash = 0;
            if (rs != null)
            {
                // Like F#'s structural array hash, only the first 18 words count.
                for (int i = 0; i < rs.Length && i < 18; i++)
                    arrayHash = -1640531527 + (rs[i].GetHashCode() + ((arrayHash << 6) + (arrayHash >> 2)));
            }
            return -1640531527 + (arrayHash + ((num << 6) + (num >> 2)));
        }

        public int CompareTo(CompressedBitArray obj) => obj is null ? 1 : CompressedBitArrayComparer.Compare(this, obj, null);

        public int CompareTo(object obj) => CompareTo((CompressedBitArray)obj);

        public int CompareTo(object obj, IComparer comp) => obj is null ? 1 : CompressedBitArrayComparer.CompareChecked(this, (CompressedBitArray)obj, null);
    }

    public static class BitUtils
    {
        /// <summary>Natural logarithm of 2: Math.Log(x) / Log2 is log2 x.</summary>
        public static readonly double Log2 = Math.Log(2.0);
    }
}
