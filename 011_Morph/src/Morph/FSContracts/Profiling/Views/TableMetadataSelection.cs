/*
 * Represents a closed set of twelve table-metadata selection choices as one class whose instances
 * differ only in an integer tag from 0 to 11. Each choice is a shared singleton held in a static
 * field and handed out by a static property, and a matching Is property tests the tag. Equality,
 * hashing and ordering all reduce to the tag, so the numbering of the cases is also their sort
 * order. The CompilationMapping attributes mark the class and each case getter so F# code sees the
 * type as a sum type with these cases.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Profiling.Views;

/// <summary>
/// The class is sealed and its constructor is internal, so code outside this assembly cannot create
/// new instances and only obtains the twelve static values through the public properties.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
[CompilationMapping(SourceConstructFlags.SumType)]
public sealed class TableMetadataSelection : IEquatable<TableMetadataSelection>, IStructuralEquatable, IComparable<TableMetadataSelection>, IComparable, IStructuralComparable
{
    /// <summary>
    /// The tag is the sole state of an instance and drives every Is property, Tag, equality,
    /// hashing and comparison; being readonly, an instance never changes case after construction.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int _tag;
    /// <summary>
    /// These singletons are created once when the type initializes, with tags 0 through 11 in
    /// declaration order; each tag matches the UnionCase index on the getter of the property that
    /// returns it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TableMetadataSelection DistinctCase = new TableMetadataSelection(0);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TableMetadataSelection AllUniqueCase = new TableMetadataSelection(1);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TableMetadataSelection EmptyCase = new TableMetadataSelection(2);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TableMetadataSelection TextCase = new TableMetadataSelection(3);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TableMetadataSelection ErrorCase = new TableMetadataSelection(4);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TableMetadataSelection NumberCase = new TableMetadataSelection(5);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TableMetadataSelection IntegerCase = new TableMetadataSelection(6);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TableMetadataSelection NonIntegerCase = new TableMetadataSelection(7);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TableMetadataSelection MaxNumberCase = new TableMetadataSelection(8);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TableMetadataSelection MinNumberCase = new TableMetadataSelection(9);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TableMetadataSelection MaxTxtLengthCase = new TableMetadataSelection(10);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TableMetadataSelection MinTxtLengthCase = new TableMetadataSelection(11);

    [DebuggerNonUserCode]
    [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(TableMetadataSelection))]
    internal TableMetadataSelection(int tag)
    {
        _tag = tag;
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TableMetadataSelection Distinct
    {
        // UnionCase index 0 ties this getter to the first case, and returning the shared field
        // means repeated reads give the same reference.
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        [DebuggerNonUserCode]
        get
        {
            return DistinctCase;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsDistinct
    {
        [DebuggerNonUserCode]
        get
        {
            // The test reads the tag rather than the reference, so any instance built with tag 0
            // counts as Distinct, not only the singleton.
            return _tag == 0;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TableMetadataSelection AllUnique
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        [DebuggerNonUserCode]
        get
        {
            return AllUniqueCase;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsAllUnique
    {
        [DebuggerNonUserCode]
        get
        {
            return _tag == 1;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TableMetadataSelection Empty
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        [DebuggerNonUserCode]
        get
        {
            return EmptyCase;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsEmpty
    {
        [DebuggerNonUserCode]
        get
        {
            return _tag == 2;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TableMetadataSelection Text
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        [DebuggerNonUserCode]
        get
        {
            return TextCase;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsText
    {
        [DebuggerNonUserCode]
        get
        {
            return _tag == 3;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TableMetadataSelection Error
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        [DebuggerNonUserCode]
        get
        {
            return ErrorCase;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsError
    {
        [DebuggerNonUserCode]
        get
        {
            return _tag == 4;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TableMetadataSelection Number
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
        [DebuggerNonUserCode]
        get
        {
            return NumberCase;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsNumber
    {
        [DebuggerNonUserCode]
        get
        {
            // Number (5), Integer (6) and NonInteger (7) are separate cases, so IsNumber is false
            // for the Integer and NonInteger values.
            return _tag == 5;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TableMetadataSelection Integer
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
        [DebuggerNonUserCode]
        get
        {
            return IntegerCase;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsInteger
    {
        [DebuggerNonUserCode]
        get
        {
            return _tag == 6;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TableMetadataSelection NonInteger
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
        [DebuggerNonUserCode]
        get
        {
            return NonIntegerCase;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsNonInteger
    {
        [DebuggerNonUserCode]
        get
        {
            return _tag == 7;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TableMetadataSelection MaxNumber
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
        [DebuggerNonUserCode]
        get
        {
            return MaxNumberCase;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsMaxNumber
    {
        [DebuggerNonUserCode]
        get
        {
            return _tag == 8;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TableMetadataSelection MinNumber
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 9)]
        [DebuggerNonUserCode]
        get
        {
            return MinNumberCase;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsMinNumber
    {
        [DebuggerNonUserCode]
        get
        {
            return _tag == 9;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TableMetadataSelection MaxTxtLength
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 10)]
        [DebuggerNonUserCode]
        get
        {
            return MaxTxtLengthCase;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsMaxTxtLength
    {
        [DebuggerNonUserCode]
        get
        {
            return _tag == 10;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TableMetadataSelection MinTxtLength
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 11)]
        [DebuggerNonUserCode]
        get
        {
            return MinTxtLengthCase;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsMinTxtLength
    {
        [DebuggerNonUserCode]
        get
        {
            return _tag == 11;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int Tag
    {
        [DebuggerNonUserCode]
        get
        {
            return _tag;
        }
    }

    [SpecialName]
    [DebuggerNonUserCode]
    internal object __DebugDisplay()
    {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TableMetadataSelection, string>>(new PrintfFormat<FSharpFunc<TableMetadataSelection, string>, Unit, string, string, string>("%+A")).Invoke(this);
    }

    public override string ToString()
    {
        // Uses the same %+A structured formatting as the debugger display, so both show the same
        // text.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TableMetadataSelection, string>>(new PrintfFormat<FSharpFunc<TableMetadataSelection, string>, Unit, string, string, TableMetadataSelection>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Orders by tag and returns the tag difference, not just -1 or 1: Distinct (0) against Error
    /// (4) gives -4, and MinTxtLength (11) against Empty (2) gives 9. With tags limited to 0..11
    /// the subtraction cannot overflow. A null argument sorts before any instance, giving 1.
    /// </summary>
    public int CompareTo(TableMetadataSelection obj)
    {
        if (this != null)
        {
            if (obj != null)
            {
                int _tag = this._tag;
                int _tag2 = obj._tag;
                if (_tag == _tag2)
                {
                    return 0;
                }
                return _tag - _tag2;
            }
            return 1;
        }
        if (obj != null)
        {
            return -1;
        }
        return 0;
    }

    public int CompareTo(object obj)
    {
        // The cast throws InvalidCastException for a non-null object of another type, while null
        // passes through and yields 1 from the typed overload.
        return CompareTo((TableMetadataSelection)obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
        // Same tag ordering as the typed overload; comp is never consulted because the tags are
        // plain ints.
        TableMetadataSelection tableMetadataSelection = (TableMetadataSelection)obj;
        if (this != null)
        {
            if (tableMetadataSelection != null)
            {
                int _tag = this._tag;
                int _tag2 = tableMetadataSelection._tag;
                if (_tag == _tag2)
                {
                    return 0;
                }
                return _tag - _tag2;
            }
            return 1;
        }
        if (tableMetadataSelection != null)
        {
            return -1;
        }
        return 0;
    }

    public int GetHashCode(IEqualityComparer comp)
    {
        // The hash is the tag itself, so equal cases hash equally and the values lie in 0..11;
        // comp is not used.
        if (this != null)
        {
            return _tag;
        }
        return 0;
    }

    public sealed override int GetHashCode()
    {
        // Passes F#'s generic equality comparer, which the overload above ignores, so the result
        // is just the tag.
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(TableMetadataSelection obj, IEqualityComparer comp)
    {
        // Two instances are equal exactly when their tags match, so a separately constructed
        // instance with the same tag equals the singleton; a null argument gives false.
        if (this != null)
        {
            if (obj != null)
            {
                int _tag = this._tag;
                int _tag2 = obj._tag;
                return _tag == _tag2;
            }
            return false;
        }
        return obj == null;
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
        TableMetadataSelection tableMetadataSelection = this;
        // The as cast turns null or an object of another type into null, giving false rather than
        // throwing as CompareTo(object) does.
        TableMetadataSelection tableMetadataSelection2 = obj as TableMetadataSelection;
        if (tableMetadataSelection2 != null)
        {
            return tableMetadataSelection.Equals(tableMetadataSelection2, comp);
        }
        return false;
    }

    public bool Equals(TableMetadataSelection obj)
    {
        if (this != null)
        {
            if (obj != null)
            {
                int _tag = this._tag;
                int _tag2 = obj._tag;
                return _tag == _tag2;
            }
            return false;
        }
        return obj == null;
    }

    public sealed override bool Equals(object obj)
    {
        // Routing through the typed Equals keeps object equality consistent with GetHashCode,
        // since both look only at the tag.
        TableMetadataSelection tableMetadataSelection = obj as TableMetadataSelection;
        if (tableMetadataSelection != null)
        {
            return Equals(tableMetadataSelection);
        }
        return false;
    }
}
