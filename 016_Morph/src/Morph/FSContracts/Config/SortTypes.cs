using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.SortTypes
{
    /// <summary>Ascending or descending order.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class SortOrder : IEquatable<SortOrder>, IStructuralEquatable, IComparable<SortOrder>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int Asc = 0;
            public const int Desc = 1;
        }

        internal readonly int _tag;

        internal SortOrder(int tag)
        {
            _tag = tag;
        }

        internal static readonly SortOrder _unique_Asc = new SortOrder(0);
        internal static readonly SortOrder _unique_Desc = new SortOrder(1);

        public int Tag => _tag;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static SortOrder Asc => _unique_Asc;

        public bool IsAsc => _tag == 0;

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static SortOrder Desc => _unique_Desc;

        public bool IsDesc => _tag == 1;

        /// <summary>The Asc case.</summary>
        public static SortOrder Ascending => _unique_Asc;

        /// <summary>The Desc case.</summary>
        public static SortOrder Descending => _unique_Desc;

        /// <summary>True for Desc.</summary>
        public bool IsDescending => IsDesc;

        public bool Equals(SortOrder obj) => obj is not null && obj._tag == _tag;

        public override bool Equals(object obj) => Equals(obj as SortOrder);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as SortOrder);

        public override int GetHashCode() => _tag;

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public int CompareTo(SortOrder obj) => obj is null ? 1 : _tag.CompareTo(obj._tag);

        public int CompareTo(object obj) => CompareTo((SortOrder)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((SortOrder)obj);

        public override string ToString()
        {
            switch (_tag)
            {
                case 0: return "Asc";
                case 1: return "Desc";
                default: return "Desc";
            }
        }
    }

    /// <summary>An order that may also keep values in the order they first appear.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class SortOrderEx : IEquatable<SortOrderEx>, IStructuralEquatable, IComparable<SortOrderEx>, IComparable, IStructuralComparable
    {
        public static class Tags
        {
            public const int FirstMention = 0;
            public const int Ascending = 1;
            public const int Descending = 2;
        }

        internal readonly int _tag;

        internal SortOrderEx(int tag)
        {
            _tag = tag;
        }

        internal static readonly SortOrderEx _unique_FirstMention = new SortOrderEx(0);
        internal static readonly SortOrderEx _unique_Ascending = new SortOrderEx(1);
        internal static readonly SortOrderEx _unique_Descending = new SortOrderEx(2);

        public int Tag => _tag;

        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static SortOrderEx FirstMention => _unique_FirstMention;

        public bool IsFirstMention => _tag == 0;

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static SortOrderEx Ascending => _unique_Ascending;

        public bool IsAscending => _tag == 1;

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static SortOrderEx Descending => _unique_Descending;

        public bool IsDescending => _tag == 2;


        public bool Equals(SortOrderEx obj) => obj is not null && obj._tag == _tag;

        public override bool Equals(object obj) => Equals(obj as SortOrderEx);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as SortOrderEx);

        public override int GetHashCode() => _tag;

        public int GetHashCode(IEqualityComparer comp) => _tag;

        public int CompareTo(SortOrderEx obj) => obj is null ? 1 : _tag.CompareTo(obj._tag);

        public int CompareTo(object obj) => CompareTo((SortOrderEx)obj);

        public int CompareTo(object obj, IComparer comp) => CompareTo((SortOrderEx)obj);

        public override string ToString()
        {
            switch (_tag)
            {
                case 0: return "FirstMention";
                case 1: return "Ascending";
                case 2: return "Descending";
                default: return "Descending";
            }
        }
    }
}
