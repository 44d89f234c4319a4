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
        internal readonly ulong[] _array;
        internal readonly int _bitWidth;
        internal readonly int _length;
        internal readonly ulong _countUL;
        internal readonly ulong _bitWidthUL;
        internal readonly ulong _mask;

        public CompressedBitArray(ulong[] array, int bitWidth, int length, ulong countUL, ulong bitWidthUL, ulong mask)
        {
            _array = array;
            _bitWidth = bitWidth;
            _length = length;
            _countUL = countUL;
            _bitWidthUL = bitWidthUL;
            _mask = mask;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public ulong[] Array => _array;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int BitWidth => _bitWidth;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int Length => _length;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public ulong CountUL => _countUL;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public ulong BitWidthUL => _bitWidthUL;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public ulong Mask => _mask;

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
                ulong v = unchecked((uint)value(i));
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

        internal ulong[] data => _array;
        internal int bitWidth => _bitWidth;
        internal ulong mask => _mask;
        internal ulong lengthAsUInt64 => _countUL;
        internal ulong bitWidthAsUInt64 => _bitWidthUL;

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
            if (cuIndex >= vector._countUL)
                throw new IndexOutOfRangeException();
            ulong totalBits = cuIndex * vector._bitWidthUL;
            int offset = unchecked((int)(totalBits & 63UL));
            int word = unchecked((int)(totalBits >> 6));
            int rest = 64 - offset;
            if (vector._bitWidth > rest)
            {
                ulong lo = vector._array[word] >> offset;
                ulong hi = vector._array[word + 1] & ((1UL << (vector._bitWidth - rest)) - 1UL);
                return unchecked((int)(lo | (hi << rest)));
            }
            return unchecked((int)((vector._array[word] >> offset) & vector._mask));
        }

        public bool Equals(CompressedBitArray obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (obj is null) return false;
            if (_bitWidth != obj._bitWidth || _length != obj._length || _countUL != obj._countUL || _bitWidthUL != obj._bitWidthUL || _mask != obj._mask) return false;
            if (ReferenceEquals(_array, obj._array)) return true;
            if (_array is null || obj._array is null || _array.Length != obj._array.Length) return false;
            return _array.AsSpan().SequenceEqual(obj._array);
        }

        public override bool Equals(object obj) => Equals(obj as CompressedBitArray);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as CompressedBitArray);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (_mask.GetHashCode() + ((num << 6) + (num >> 2)));
            num = -1640531527 + (_bitWidthUL.GetHashCode() + ((num << 6) + (num >> 2)));
            num = -1640531527 + (_countUL.GetHashCode() + ((num << 6) + (num >> 2)));
            num = -1640531527 + (_length + ((num << 6) + (num >> 2)));
            num = -1640531527 + (_bitWidth + ((num << 6) + (num >> 2)));
            int arrayHash = 0;
            if (_array != null)
            {
                // Like F#'s structural array hash, only the first 18 words count.
                for (int i = 0; i < _array.Length && i < 18; i++)
                    arrayHash = -1640531527 + (_array[i].GetHashCode() + ((arrayHash << 6) + (arrayHash >> 2)));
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
