/*
 * Models a two-way switch, Direct with tag 0 and Inverted with tag 1, as an F# sum type whose two
 * values are shared singletons. Callers take a value from the static Direct or Inverted property
 * and test it with IsDirect, IsInverted or Tag. Equality, hashing and ordering all depend on the
 * tag alone, following the same rules as TableMetadataSelection.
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
/// Sealed with an internal constructor, so outside this assembly the only values are the two
/// returned by the static properties.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
[CompilationMapping(SourceConstructFlags.SumType)]
public sealed class TableMetadataSelectionMode : IEquatable<TableMetadataSelectionMode>, IStructuralEquatable, IComparable<TableMetadataSelectionMode>, IComparable, IStructuralComparable
{
    /// <summary>
    /// The tag is the only state, 0 for Direct and 1 for Inverted, and cannot change after
    /// construction.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int _tag;

    /// <summary>
    /// Created once at type initialization; Direct sorts before Inverted because its tag is lower.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TableMetadataSelectionMode DirectCase = new TableMetadataSelectionMode(0);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly TableMetadataSelectionMode InvertedCase = new TableMetadataSelectionMode(1);

    [DebuggerNonUserCode]
    [TypeMemberAccess(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(TableMetadataSelectionMode))]
    internal TableMetadataSelectionMode(int tag)
    {
        _tag = tag;
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TableMetadataSelectionMode Direct
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        [DebuggerNonUserCode]
        get
        {
            return DirectCase;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsDirect
    {
        [DebuggerNonUserCode]
        get
        {
            // Reads the tag, not the reference, so any instance built with tag 0 counts as Direct.
            return _tag == 0;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static TableMetadataSelectionMode Inverted
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        [DebuggerNonUserCode]
        get
        {
            return InvertedCase;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsInverted
    {
        [DebuggerNonUserCode]
        get
        {
            return _tag == 1;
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
        // Supplies the debugger text through F# %+A structured printing, shown unquoted because of
        // the nq flag on the class attribute.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TableMetadataSelectionMode, string>>(new PrintfFormat<FSharpFunc<TableMetadataSelectionMode, string>, Unit, string, string, string>("%+A")).Invoke(this);
    }

    public override string ToString()
    {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TableMetadataSelectionMode, string>>(new PrintfFormat<FSharpFunc<TableMetadataSelectionMode, string>, Unit, string, string, TableMetadataSelectionMode>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Returns the tag difference, so Direct against Inverted gives -1, Inverted against Direct
    /// gives 1, and equal cases give 0; a null argument sorts first and gives 1.
    /// </summary>
    public int CompareTo(TableMetadataSelectionMode obj)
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
        // The cast throws InvalidCastException for a non-null object of another type; null reaches
        // the typed overload and yields 1.
        return CompareTo((TableMetadataSelectionMode)obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
        // Same tag ordering as the typed overload; comp is not used.
        TableMetadataSelectionMode tableMetadataSelectionMode = (TableMetadataSelectionMode)obj;
        if (this != null)
        {
            if (tableMetadataSelectionMode != null)
            {
                int _tag = this._tag;
                int _tag2 = tableMetadataSelectionMode._tag;
                if (_tag == _tag2)
                {
                    return 0;
                }

                return _tag - _tag2;
            }

            return 1;
        }

        if (tableMetadataSelectionMode != null)
        {
            return -1;
        }

        return 0;
    }

    /// <summary>
    /// The hash is the tag, so Direct hashes to 0 and Inverted to 1, matching Equals.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
        if (this != null)
        {
            return _tag;
        }

        return 0;
    }

    public sealed override int GetHashCode()
    {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(TableMetadataSelectionMode obj, IEqualityComparer comp)
    {
        // Equal exactly when the tags match; a null argument gives false.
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
        TableMetadataSelectionMode tableMetadataSelectionMode = this;
        // The as cast makes null or a foreign type give false instead of throwing.
        TableMetadataSelectionMode tableMetadataSelectionMode2 = obj as TableMetadataSelectionMode;
        if (tableMetadataSelectionMode2 != null)
        {
            return tableMetadataSelectionMode.Equals(tableMetadataSelectionMode2, comp);
        }

        return false;
    }

    public bool Equals(TableMetadataSelectionMode obj)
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
        // Delegates to the typed Equals so object equality agrees with the tag-based hash.
        TableMetadataSelectionMode tableMetadataSelectionMode = obj as TableMetadataSelectionMode;
        if (tableMetadataSelectionMode != null)
        {
            return Equals(tableMetadataSelectionMode);
        }

        return false;
    }
}
