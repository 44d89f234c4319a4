/*
 * Models two closed sets of named choices as sealed classes whose cases are shared static
 * instances, each carrying only an integer tag. AssetResolveStrategy has four cases, tagged 0 to
 * 3, and AssetResolvedBy has two, tagged 0 and 1. Equality, hashing, ordering and ToString all
 * read that tag alone. So any two instances with the same tag behave as the same value, and cases
 * order by their tag number.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Catalog;

[Serializable]
[DebuggerDisplay("{ToString(),nq}")]
public sealed class AssetResolveStrategy : IEquatable<AssetResolveStrategy>, IStructuralEquatable, IComparable<AssetResolveStrategy>, IComparable, IStructuralComparable
{
    /// <summary>
    /// The only state of an instance. Tags 0–3 match the four static instances declared below, in
    /// that order.
    /// </summary>
    internal readonly int _tag;

    internal static readonly AssetResolveStrategy preferIdThenPath = new AssetResolveStrategy(0);
    internal static readonly AssetResolveStrategy preferPathThenId = new AssetResolveStrategy(1);
    internal static readonly AssetResolveStrategy idOnly = new AssetResolveStrategy(2);
    internal static readonly AssetResolveStrategy pathOnly = new AssetResolveStrategy(3);

    /// <summary>
    /// The constructor is internal, so outside code gets instances through the static properties.
    /// An instance built here with an existing tag still equals the shared one, because comparisons
    /// use the tag, not the reference.
    /// </summary>
    internal AssetResolveStrategy(int tag)
    {
        _tag = tag;
    }

    public static AssetResolveStrategy PreferIdThenPath => preferIdThenPath;

    public bool IsPreferIdThenPath => Tag == 0;

    public static AssetResolveStrategy PreferPathThenId => preferPathThenId;

    public bool IsPreferPathThenId => Tag == 1;

    public static AssetResolveStrategy IdOnly => idOnly;

    public bool IsIdOnly => Tag == 2;

    public static AssetResolveStrategy PathOnly => pathOnly;

    public bool IsPathOnly => Tag == 3;

    public int Tag => _tag;

    public override string ToString()
    {
        // Any tag other than 0, 1 or 2 falls to the default branch and prints "PathOnly".
        switch (_tag)
        {
            case 0:
                return "PreferIdThenPath";
            case 1:
                return "PreferPathThenId";
            case 2:
                return "IdOnly";
            default:
                return "PathOnly";
        }
    }

    /// <summary>
    /// Returns the tag difference, so only its sign is meaningful. For example, PreferIdThenPath
    /// (0) against PathOnly (3) gives 0 - 3 = -3. Any instance ranks above null.
    /// </summary>
    public int CompareTo(AssetResolveStrategy obj)
    {
        if (obj is null)
        {
            return 1;
        }
        int self = _tag;
        int other = obj._tag;
        if (self == other)
        {
            return 0;
        }
        return self - other;
    }

    public int CompareTo(object obj)
    {
        // The cast throws InvalidCastException for an object of another type. A null argument
        // casts to null and yields 1.
        return CompareTo((AssetResolveStrategy)obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
        // The comparer argument is ignored, so the ordering is always the plain tag ordering.
        return CompareTo((AssetResolveStrategy)obj);
    }

    public int GetHashCode(IEqualityComparer comp)
    {
        // The hash is the tag itself, whatever comparer is passed, so equal values always hash
        // equally.
        return _tag;
    }

    public override int GetHashCode()
    {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(AssetResolveStrategy obj, IEqualityComparer comp)
    {
        if (obj is null)
        {
            return false;
        }
        return _tag == obj._tag;
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
        // A null or differently typed argument returns false rather than throwing, unlike
        // CompareTo(object).
        if (obj is AssetResolveStrategy other)
        {
            return Equals(other, comp);
        }
        return false;
    }

    public bool Equals(AssetResolveStrategy obj)
    {
        if (obj is null)
        {
            return false;
        }
        return _tag == obj._tag;
    }

    public override bool Equals(object obj)
    {
        if (obj is AssetResolveStrategy other)
        {
            return Equals(other);
        }
        return false;
    }
}

/// <summary>
/// Reports which key matched: Id is tag 0 and Path is tag 1. It follows the same tag-based
/// equality, hashing and ordering rules as the strategy type.
/// </summary>
[Serializable]
[DebuggerDisplay("{ToString(),nq}")]
public sealed class AssetResolvedBy : IEquatable<AssetResolvedBy>, IStructuralEquatable, IComparable<AssetResolvedBy>, IComparable, IStructuralComparable
{
    internal readonly int _tag;

    internal static readonly AssetResolvedBy id = new AssetResolvedBy(0);
    internal static readonly AssetResolvedBy path = new AssetResolvedBy(1);

    internal AssetResolvedBy(int tag)
    {
        _tag = tag;
    }

    public static AssetResolvedBy Id => id;

    public bool IsId => Tag == 0;

    public static AssetResolvedBy Path => path;

    public bool IsPath => Tag == 1;

    public int Tag => _tag;

    public override string ToString()
    {
        // Any tag other than 0 prints "Path".
        return _tag == 0 ? "Id" : "Path";
    }

    public int CompareTo(AssetResolvedBy obj)
    {
        if (obj is null)
        {
            return 1;
        }
        int self = _tag;
        int other = obj._tag;
        if (self == other)
        {
            return 0;
        }
        return self - other;
    }

    public int CompareTo(object obj)
    {
        return CompareTo((AssetResolvedBy)obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
        return CompareTo((AssetResolvedBy)obj);
    }

    public int GetHashCode(IEqualityComparer comp)
    {
        return _tag;
    }

    public override int GetHashCode()
    {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(AssetResolvedBy obj, IEqualityComparer comp)
    {
        if (obj is null)
        {
            return false;
        }
        return _tag == obj._tag;
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
        if (obj is AssetResolvedBy other)
        {
            return Equals(other, comp);
        }
        return false;
    }

    public bool Equals(AssetResolvedBy obj)
    {
        if (obj is null)
        {
            return false;
        }
        return _tag == obj._tag;
    }

    public override bool Equals(object obj)
    {
        if (obj is AssetResolvedBy other)
        {
            return Equals(other);
        }
        return false;
    }
}
