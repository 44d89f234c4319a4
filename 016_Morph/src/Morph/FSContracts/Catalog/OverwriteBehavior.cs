using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Catalog;

/// <summary>
/// What a catalog move or rename does when the target name is taken: overwrite it (tag 0), fail
/// (tag 1) or do nothing (tag 2). An F# union without fields: equal and ordered by tag.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.SumType)]
public sealed class OverwriteBehavior : IEquatable<OverwriteBehavior>, IStructuralEquatable, IComparable<OverwriteBehavior>, IComparable, IStructuralComparable
{
    public static class Tags
    {
        public const int Overwrite = 0;
        public const int Fail = 1;
        public const int DoNothing = 2;
    }

    internal readonly int _tag;

    internal static readonly OverwriteBehavior _unique_Overwrite = new OverwriteBehavior(Tags.Overwrite);
    internal static readonly OverwriteBehavior _unique_Fail = new OverwriteBehavior(Tags.Fail);
    internal static readonly OverwriteBehavior _unique_DoNothing = new OverwriteBehavior(Tags.DoNothing);

    internal OverwriteBehavior(int tag)
    {
        _tag = tag;
    }

    public int Tag => _tag;

    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    public static OverwriteBehavior Overwrite => _unique_Overwrite;

    public bool IsOverwrite => _tag == Tags.Overwrite;

    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    public static OverwriteBehavior Fail => _unique_Fail;

    public bool IsFail => _tag == Tags.Fail;

    [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
    public static OverwriteBehavior DoNothing => _unique_DoNothing;

    public bool IsDoNothing => _tag == Tags.DoNothing;

    public override string ToString() => _tag switch
    {
        Tags.Overwrite => "Overwrite",
        Tags.Fail => "Fail",
        _ => "DoNothing",
    };

    public bool Equals(OverwriteBehavior obj) => obj is not null && _tag == obj._tag;

    public override bool Equals(object obj) => Equals(obj as OverwriteBehavior);

    public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as OverwriteBehavior);

    public override int GetHashCode() => _tag;

    public int GetHashCode(IEqualityComparer comp) => _tag;

    public int CompareTo(OverwriteBehavior obj) => obj is null ? 1 : _tag.CompareTo(obj._tag);

    public int CompareTo(object obj) => CompareTo((OverwriteBehavior)obj);

    public int CompareTo(object obj, IComparer comp) => CompareTo((OverwriteBehavior)obj);
}
