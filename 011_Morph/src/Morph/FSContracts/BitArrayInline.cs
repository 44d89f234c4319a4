using System;
using System.Collections;
using System.Numerics;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// A bit per row or per vocabulary entry, 32 to a word (bit i is bit i % 32 of word i / 32),
    /// and the number of bits in use. The words may be changed in place (a filter is narrowed by
    /// AND-ing into them). Equality, hashing and order are structural, over the words and the
    /// length, as an F# record gives them.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class BitArrayInline : IEquatable<BitArrayInline>, IStructuralEquatable, IComparable<BitArrayInline>, IComparable, IStructuralComparable
    {
        internal readonly uint[] array;
        internal readonly int length;

        public BitArrayInline(uint[] array, int length)
        {
            this.array = array;
            this.length = length;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public uint[] Array => array;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int Length => length;

        public int CompareTo(BitArrayInline obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo((BitArrayInline)obj);

        public int CompareTo(object obj, IComparer comp)
        {
            var other = (BitArrayInline)obj;
            if (other is null)
                return 1;
            int c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, array, other.array);
            return c != 0 ? c : length.CompareTo(other.length);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (length + ((num << 6) + (num >> 2)));
            return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, array) + ((num << 6) + (num >> 2)));
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is BitArrayInline other && length == other.length
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, array, other.array);

        public bool Equals(BitArrayInline obj) => Equals(obj, LanguagePrimitives.GenericEqualityComparer);

        public override bool Equals(object obj) => obj is BitArrayInline other && Equals(other);

        public override string ToString() => $"BitArrayInline {length} bits, {BitArrayInlineModule.GetTrueCount(this)} set";
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class BitArrayInlineModule
    {
        /// <summary>The number of set bits in the words, unused tail bits included.</summary>
        public static int GetTrueCount(BitArrayInline bits)
        {
            int count = 0;
            foreach (uint word in bits.array)
                count += BitOperations.PopCount(word);
            return count;
        }
    }
}
