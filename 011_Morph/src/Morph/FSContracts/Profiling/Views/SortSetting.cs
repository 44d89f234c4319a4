using System;
using Microsoft.FSharp.Core;
using SortOrder = Morph.FSContracts.Profiling.Domain.SortOrder;

namespace Morph.FSContracts.Profiling.Views
{
    /// <summary>
    /// What the lines of a profile field view are sorted by: the value (tag 0) or its count
    /// (tag 1). One shared instance per case; equality and ordering use the tag.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class SortField : IEquatable<SortField>, IComparable<SortField>, IComparable
    {
        internal readonly int _tag;
        internal static readonly SortField _value = new SortField(0);
        internal static readonly SortField _count = new SortField(1);

        internal SortField(int tag)
        {
            _tag = tag;
        }

        public static SortField Value => _value;

        public static SortField Count => _count;

        public bool IsValue => _tag == 0;

        public bool IsCount => _tag == 1;

        public int Tag => _tag;

        public override string ToString() => _tag == 0 ? "Value" : "Count";

        public bool Equals(SortField obj) => obj != null && _tag == obj._tag;

        public override bool Equals(object obj) => Equals(obj as SortField);

        public override int GetHashCode() => _tag;

        public int CompareTo(SortField obj) => obj != null ? _tag - obj._tag : 1;

        public int CompareTo(object obj) => CompareTo((SortField)obj);
    }

    /// <summary>The sort of a profile field view: the field sorted by and the order.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class SortSetting : IEquatable<SortSetting>
    {
        internal readonly SortField sortField;
        internal readonly SortOrder sortOrder;

        public SortSetting(SortField sortField, SortOrder sortOrder)
        {
            this.sortField = sortField;
            this.sortOrder = sortOrder;
        }

        public SortField SortField => sortField;

        public SortOrder SortOrder => sortOrder;

        public bool Equals(SortSetting obj) => obj != null && sortField.Equals(obj.sortField) && sortOrder.Equals(obj.sortOrder);

        public override bool Equals(object obj) => Equals(obj as SortSetting);

        public override int GetHashCode() => -1640531527 + (sortOrder.GetHashCode() + ((sortField.GetHashCode() << 6) + (sortField.GetHashCode() >> 2)));
    }
}
