/*
 * Holds eight fixed values describing a resolved asset and gives them F#-style structural
 * equality, hashing and ordering. The constructor stores each argument as given, with no checks,
 * and the properties only read the fields. CompareTo and Equals both walk the fields in
 * declaration order and stop at the first difference. GetHashCode folds the same fields in reverse
 * order through CombineHash. The parameterless overloads pass F#'s generic comparer or equality
 * comparer to the overloads that take a comparer.
 */
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Catalog;

/// <summary>
/// Represents resolved asset information.
/// </summary>
[Serializable]
public sealed record ResolvedAssetInfo : IStructuralEquatable, IComparable<ResolvedAssetInfo>, IComparable, IStructuralComparable
{
    private readonly Guid _id;
    private readonly string _path;
    private readonly string _name;
    private readonly string _description;
    private readonly string _iconName;
    private readonly AssetResolvedBy _resolvedBy;
    private readonly bool _canBeComputed;
    private readonly bool _acceptsInputDataset;

    public ResolvedAssetInfo(
        Guid id,
        string path,
        string name,
        string description,
        string iconName,
        AssetResolvedBy resolvedBy,
        bool canBeComputed,
        bool acceptsInputDataset)
    {
        _id = id;
        _path = path;
        _name = name;
        _description = description;
        _iconName = iconName;
        _resolvedBy = resolvedBy;
        _canBeComputed = canBeComputed;
        _acceptsInputDataset = acceptsInputDataset;
    }

    /// <summary>
    /// Gets the Id.
    /// </summary>
    public Guid Id
    {
        get => _id;
    }

    /// <summary>
    /// Gets the Path.
    /// </summary>
    public string Path
    {
        get => _path;
    }

    /// <summary>
    /// Gets the Name.
    /// </summary>
    public string Name
    {
        get => _name;
    }

    /// <summary>
    /// Gets the Description.
    /// </summary>
    public string Description
    {
        get => _description;
    }

    /// <summary>
    /// Gets the IconName.
    /// </summary>
    public string IconName
    {
        get => _iconName;
    }

    /// <summary>
    /// Gets the ResolvedBy.
    /// </summary>
    public AssetResolvedBy ResolvedBy
    {
        get => _resolvedBy;
    }

    /// <summary>
    /// Gets the CanBeComputed.
    /// </summary>
    public bool CanBeComputed
    {
        get => _canBeComputed;
    }

    /// <summary>
    /// Gets the AcceptsInputDataset.
    /// </summary>
    public bool AcceptsInputDataset
    {
        get => _acceptsInputDataset;
    }

    public int CompareTo(ResolvedAssetInfo obj)
    {
        // Supplies F#'s generic comparer so the Id and ResolvedBy steps run the same way they
        // would when called from F# code.
        return CompareTo(obj, LanguagePrimitives.GenericComparer);
    }

    public int CompareTo(object obj)
    {
        // The cast throws InvalidCastException for an object of another type, while null passes
        // through and ends up in the null check below.
        return CompareTo((ResolvedAssetInfo)obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
        var other = (ResolvedAssetInfo)obj;
        // Any instance ranks after null, so null sorts first: comparing against null returns 1.
        if (other is null)
            return 1;

        int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _id, other._id);
        if (result != 0)
            return result;

        // Ordinal comparison is case-sensitive and ignores culture, and a null string ranks before
        // any non-null string.
        result = string.CompareOrdinal(_path, other._path);
        if (result != 0)
            return result;

        result = string.CompareOrdinal(_name, other._name);
        if (result != 0)
            return result;

        result = string.CompareOrdinal(_description, other._description);
        if (result != 0)
            return result;

        result = string.CompareOrdinal(_iconName, other._iconName);
        if (result != 0)
            return result;

        result = _resolvedBy.CompareTo(other._resolvedBy, comp);
        if (result != 0)
            return result;

        // Booleans become 0 or 1, so false sorts before true; false against true gives 0 - 1 = -1.
        result = (_canBeComputed ? 1 : 0) - (other._canBeComputed ? 1 : 0);
        if (result != 0)
            return result;

        return (_acceptsInputDataset ? 1 : 0) - (other._acceptsInputDataset ? 1 : 0);
    }

    public int GetHashCode(IEqualityComparer comp)
    {
        // The fields here are the same ones Equals checks, so equal instances get equal hashes. A
        // null string contributes 0.
        int hash = 0;
        hash = CombineHash(hash, _acceptsInputDataset ? 1 : 0);
        hash = CombineHash(hash, _canBeComputed ? 1 : 0);
        hash = CombineHash(hash, _resolvedBy.GetHashCode(comp));
        hash = CombineHash(hash, _iconName?.GetHashCode() ?? 0);
        hash = CombineHash(hash, _description?.GetHashCode() ?? 0);
        hash = CombineHash(hash, _name?.GetHashCode() ?? 0);
        hash = CombineHash(hash, _path?.GetHashCode() ?? 0);
        // Id is folded in last, so it has the least mixing applied to it.
        hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _id));
        return hash;
    }

    public override int GetHashCode()
    {
        // Uses the F# generic equality comparer, matching the comparer chosen for the
        // parameterless CompareTo.
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(ResolvedAssetInfo obj, IEqualityComparer comp)
    {
        if (obj is null)
            return false;

        // Strings are compared ordinally and case-sensitively, and two nulls count as equal. The
        // && chain stops at the first field that differs.
        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _id, obj._id)
            && string.Equals(_path, obj._path)
            && string.Equals(_name, obj._name)
            && string.Equals(_description, obj._description)
            && string.Equals(_iconName, obj._iconName)
            && _resolvedBy.Equals(obj._resolvedBy, comp)
            && _canBeComputed == obj._canBeComputed
            && _acceptsInputDataset == obj._acceptsInputDataset;
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
        // Returns false instead of throwing when obj is null or is not a ResolvedAssetInfo.
        return obj is ResolvedAssetInfo other && Equals(other, comp);
    }

    private static int CombineHash(int hash, int value)
    {
        // Adds the value to the previous hash shifted left 6 plus the previous hash shifted right
        // 2, then adds a fixed constant. The right shift keeps the sign, and overflow wraps in the
        // default unchecked context. Starting from hash 0 with value 1, the result is -1640531527
        // + 1 = -1640531526.
        return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
    }
}
