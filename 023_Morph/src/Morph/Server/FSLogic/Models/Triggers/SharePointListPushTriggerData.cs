/*
 * An immutable record of three optional strings (site URL, partition id, partition name) with
 * structural equality, hashing, ordering and printing. The constructor stores the three options
 * once and the read-only properties expose them. Each comparison and equality method works field
 * by field in declaration order and stops at the first difference. Hashing folds the same fields
 * in reverse order, so records that are equal under a comparer also hash equally under that
 * comparer.
 */
namespace Morph.Server.FSLogic.Models.Triggers;

using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;
using Unit = Microsoft.FSharp.Core.Unit;

[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class SharePointListPushTriggerData : IEquatable<SharePointListPushTriggerData>, IComparable<SharePointListPushTriggerData>, IComparable, IStructuralEquatable, IStructuralComparable
{
    /// <summary>
    /// Backing store for siteUrl. None of the three backing fields is assigned anywhere in this
    /// type except the constructor.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<string> SiteUrlOption;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<string> PartitionIdOption;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal FSharpOption<string> PartitionNameOption;

    /// <summary>
    /// The mapping index (0, 1, 2) fixes the field order that comparison and equality follow.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public FSharpOption<string> siteUrl
    {
        [DebuggerNonUserCode]
        get
        {
            return SiteUrlOption;
        }
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public FSharpOption<string> partitionId
    {
        [DebuggerNonUserCode]
        get
        {
            return PartitionIdOption;
        }
    }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public FSharpOption<string> partitionName
    {
        [DebuggerNonUserCode]
        get
        {
            return PartitionNameOption;
        }
    }

    /// <summary>
    /// DynamicDependency keeps this type's fields and properties from being removed by trimming, so
    /// reflection-based use such as printing still finds them.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SharePointListPushTriggerData
    ))]
    public SharePointListPushTriggerData(FSharpOption<string> siteUrl, FSharpOption<string> partitionId, FSharpOption<string> partitionName)
    {
        SiteUrlOption = siteUrl;
        PartitionIdOption = partitionId;
        PartitionNameOption = partitionName;
    }

    public override string ToString()
    {
        // "%+A" is F# structured formatting, so the output lists each field by name with its
        // option value.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SharePointListPushTriggerData, string>>(new PrintfFormat<FSharpFunc<SharePointListPushTriggerData, string>, Unit, string, string, SharePointListPushTriggerData>("%+A")).Invoke(this);
    }

    public int CompareTo(SharePointListPushTriggerData obj)
    {
        // A null record sorts before any non-null one, and two nulls compare as equal (0).
        if (this != null)
        {
            if (obj != null)
            {
                // An absent value (None) sorts before a present one, and present strings compare
                // as strings. Example: siteUrl None against Some "a" returns a negative number at
                // once, and the partition fields are never read.
                int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, siteUrl, obj.siteUrl);
                if (num < 0)
                {
                    return num;
                }

                if (num > 0)
                {
                    return num;
                }

                int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, partitionId, obj.partitionId);
                if (num2 < 0)
                {
                    return num2;
                }

                if (num2 > 0)
                {
                    return num2;
                }

                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, partitionName, obj.partitionName);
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
        // The cast throws InvalidCastException when obj is some other type. A null obj reaches the
        // typed overload as null and gives 1.
        return CompareTo((SharePointListPushTriggerData)obj);
    }

    /// <summary>
    /// Same field order as CompareTo(SharePointListPushTriggerData), except that the caller's
    /// comparer is used for every field instead of the generic comparer.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
        SharePointListPushTriggerData sharePointListPushTriggerData = (SharePointListPushTriggerData)obj;
        if (this != null)
        {
            if ((SharePointListPushTriggerData)obj != null)
            {
                int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, siteUrl, sharePointListPushTriggerData.siteUrl);
                if (num < 0)
                {
                    return num;
                }

                if (num > 0)
                {
                    return num;
                }

                int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, partitionId, sharePointListPushTriggerData.partitionId);
                if (num2 < 0)
                {
                    return num2;
                }

                if (num2 > 0)
                {
                    return num2;
                }

                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, partitionName, sharePointListPushTriggerData.partitionName);
            }

            return 1;
        }

        if ((SharePointListPushTriggerData)obj != null)
        {
            return -1;
        }

        return 0;
    }

    /// <summary>
    /// Each step computes constant + fieldHash + (num &lt;&lt; 6) + (num &gt;&gt; 2), so earlier
    /// results are shifted and mixed into later ones. On the first step num is 0, which leaves only
    /// the constant plus the partitionName hash. Integer overflow wraps silently.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
        if (this != null)
        {
            int num = 0;
            // partitionName is folded first and siteUrl last, which is the reverse of the
            // comparison order. Changing this order changes every hash value but not equality.
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, partitionName) + (num << 6) + (num >> 2));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, partitionId) + (num << 6) + (num >> 2));
            return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, siteUrl) + (num << 6) + (num >> 2));
        }

        return 0;
    }

    public override sealed int GetHashCode()
    {
        // This uses the same generic equality comparer whose semantics Equals follows, which keeps
        // GetHashCode consistent with Equals.
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Equality short-circuits: a mismatch in siteUrl returns false without looking at the
    /// partition fields.
    /// </summary>
    public bool Equals(SharePointListPushTriggerData obj, IEqualityComparer comp)
    {
        if (this != null)
        {
            if (obj != null)
            {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, siteUrl, obj.siteUrl))
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, partitionId, obj.partitionId))
                    {
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, partitionName, obj.partitionName);
                    }

                    return false;
                }

                return false;
            }

            return false;
        }

        // This is reached only when this is null, and it returns true only if obj is also null.
        return object.ReferenceEquals(obj, null);
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
        // A null obj, or an obj of another type, gives false here rather than throwing.
        SharePointListPushTriggerData sharePointListPushTriggerData = obj as SharePointListPushTriggerData;
        if (sharePointListPushTriggerData != null)
        {
            return Equals(sharePointListPushTriggerData, comp);
        }

        return false;
    }

    public bool Equals(SharePointListPushTriggerData obj)
    {
        if (this != null)
        {
            if (obj != null)
            {
                // This compares the fields without a caller-supplied comparer. For these string
                // options it agrees with Equals(obj, comp) when that is called with the generic
                // equality comparer.
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(siteUrl, obj.siteUrl))
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(partitionId, obj.partitionId))
                    {
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(partitionName, obj.partitionName);
                    }

                    return false;
                }

                return false;
            }

            return false;
        }

        return object.ReferenceEquals(obj, null);
    }

    public override sealed bool Equals(object obj)
    {
        // Unlike CompareTo(object), a wrong type or null gives false instead of throwing.
        SharePointListPushTriggerData sharePointListPushTriggerData = obj as SharePointListPushTriggerData;
        if (sharePointListPushTriggerData != null)
        {
            return Equals(sharePointListPushTriggerData);
        }

        return false;
    }
}
