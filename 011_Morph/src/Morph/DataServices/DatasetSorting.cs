/*
 * Two immutable record types describe a sort: DatasetSortInfo pairs a field index with a
 * SortOrder, and DatasetSorting pairs such a description with an integer vector. Both give value
 * semantics, so instances are equal, hashed and ordered by their contents rather than by
 * reference. Ordering is lexicographic over the fields in declaration order, and the first
 * non-zero result decides. The plain overloads use F#'s generic comparer and equality. The
 * IStructural overloads take a caller-supplied comparer and pass it down to the nested fields.
 * Hashes are built from the same fields that equality checks, so equal values hash alike.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts.SortTypes;
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
namespace Morph.DataServices;

/// <summary>
/// Identifies one field by its position together with the direction in which to sort it.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class DatasetSortInfo : IEquatable<DatasetSortInfo>, IStructuralEquatable, IComparable<DatasetSortInfo>, IComparable, IStructuralComparable
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int fieldIndex;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly SortOrder sortOrder;
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields|DynamicallyAccessedMemberTypes.NonPublicFields|DynamicallyAccessedMemberTypes.PublicProperties|DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DatasetSortInfo))]
    public DatasetSortInfo(int fieldIndex, SortOrder sortOrder)
    {
        this.fieldIndex = fieldIndex;
        this.sortOrder = sortOrder;
    }

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public int FieldIndex
    {
        [DebuggerNonUserCode]
        get => fieldIndex;
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public SortOrder SortOrder
    {
        [DebuggerNonUserCode]
        get => sortOrder;
    }

    /// <summary>
    /// Uses F#'s "%+A" structured format, so the text shows the record with its field names and
    /// values.
    /// </summary>
    public override string ToString()
    {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DatasetSortInfo, string>>(new PrintfFormat<FSharpFunc<DatasetSortInfo, string>, Unit, string, string, DatasetSortInfo>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Orders by fieldIndex first, and compares sortOrder through F#'s generic comparer only when
    /// the indices tie. For example, (2, any order) against (5, any order) is negative from the
    /// indices alone. A null argument sorts before this instance, giving 1.
    /// </summary>
    public int CompareTo(DatasetSortInfo obj)
    {
        if (this != null)
        {
            if (obj != null)
            {
                int num = Operators.Compare(fieldIndex, obj.fieldIndex);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                var genericComparer = LanguagePrimitives.GenericComparer;
                var sortOrder = this.sortOrder;
                var obj2 = obj.sortOrder;
                return sortOrder.CompareTo(obj2, genericComparer);
            }
            return 1;
        }
        if (obj != null)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// The explicit cast throws InvalidCastException for a non-null argument of another type. A
    /// null argument passes through to the typed overload and yields 1.
    /// </summary>
    public int CompareTo(object obj)
    {
        return CompareTo((DatasetSortInfo)obj);
    }

    /// <summary>
    /// Same order as the typed overload, but the supplied comparer is used for the sortOrder step.
    /// The index comparison does not use it.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
        var datasetSortInfo = (DatasetSortInfo)obj;
        if (this != null)
        {
            if ((DatasetSortInfo)obj != null)
            {
                int num = Operators.Compare(fieldIndex, datasetSortInfo.fieldIndex);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                var sortOrder = this.sortOrder;
                var obj2 = datasetSortInfo.sortOrder;
                return sortOrder.CompareTo(obj2, comp);
            }
            return 1;
        }
        if ((DatasetSortInfo)obj != null)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Starting from zero, the first step reduces to the constant plus sortOrder's hash. The second
    /// step adds fieldIndex, the same constant and the first total shifted left by 6 and right by
    /// 2. Both fields that Equals checks feed in, so equal instances produce equal hashes.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
        if (this != null)
        {
            int num = 0;
            num = -1640531527 + (sortOrder.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (fieldIndex + ((num << 6) + (num >> 2)));
            return num;
        }
        return 0;
    }

    /// <summary>
    /// Uses F#'s generic equality comparer, so the result agrees with Equals(object).
    /// </summary>
    public sealed override int GetHashCode()
    {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// The field index must match exactly, and sortOrder equality is delegated with the supplied
    /// comparer.
    /// </summary>
    public bool Equals(DatasetSortInfo obj, IEqualityComparer comp)
    {
        if (this != null)
        {
            if (obj != null)
            {
                if (fieldIndex == obj.fieldIndex)
                {
                    var sortOrder = this.sortOrder;
                    var obj2 = obj.sortOrder;
                    return sortOrder.Equals(obj2, comp);
                }
                return false;
            }
            return false;
        }
        if (obj != null)
        {
            return false;
        }
        return true;
    }

    public bool Equals(DatasetSortInfo obj)
    {
        if (this != null)
        {
            if (obj != null)
            {
                if (fieldIndex == obj.fieldIndex)
                {
                    return sortOrder.Equals(obj.sortOrder);
                }
                return false;
            }
            return false;
        }
        if (obj != null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// An argument that is null or not a DatasetSortInfo is never equal.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
        var datasetSortInfo = obj as DatasetSortInfo;
        if (datasetSortInfo != null)
        {
            return Equals(datasetSortInfo);
        }
        return false;
    }

    /// <summary>
    /// A non-matching type returns false and never throws, unlike the cast in CompareTo(object,
    /// IComparer).
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
        var datasetSortInfo = this;
        var datasetSortInfo2 = obj as DatasetSortInfo;
        if (datasetSortInfo2 != null)
        {
            return datasetSortInfo.Equals(datasetSortInfo2, comp);
        }
        return false;
    }
}

/// <summary>
/// Pairs a sort description with an integer vector. The array reference is stored as passed, so
/// changing its elements later changes this value's equality, hash and position in any ordering.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class DatasetSorting : IEquatable<DatasetSorting>, IStructuralEquatable, IComparable<DatasetSorting>, IComparable, IStructuralComparable
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly DatasetSortInfo sortInfo;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int[] sortVector;
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields|DynamicallyAccessedMemberTypes.NonPublicFields|DynamicallyAccessedMemberTypes.PublicProperties|DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(DatasetSorting))]
    public DatasetSorting(DatasetSortInfo sortInfo, int[] sortVector)
    {
        this.sortInfo = sortInfo;
        this.sortVector = sortVector;
    }

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public DatasetSortInfo SortInfo
    {
        [DebuggerNonUserCode]
        get => sortInfo;
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public int[] SortVector
    {
        [DebuggerNonUserCode]
        get => sortVector;
    }

    public override string ToString()
    {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DatasetSorting, string>>(new PrintfFormat<FSharpFunc<DatasetSorting, string>, Unit, string, string, DatasetSorting>("%+A")).Invoke(this);
    }

    public int CompareTo(DatasetSorting obj)
    {
        if (this != null)
        {
            if (obj != null)
            {
                // sortInfo decides first, and this instance's sortInfo must be non-null or the
                // call throws. Only on a tie are the vectors compared by their contents through F#
                // generic comparison.
                int num = sortInfo.CompareTo(obj.sortInfo);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, sortVector, obj.sortVector);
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
        return CompareTo((DatasetSorting)obj);
    }

    /// <summary>
    /// The supplied comparer is used for both the sortInfo step and the vector step.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
        DatasetSorting datasetSorting = (DatasetSorting)obj;
        if (this != null)
        {
            if ((DatasetSorting)obj != null)
            {
                int num = sortInfo.CompareTo(datasetSorting.sortInfo, comp);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, sortVector, datasetSorting.sortVector);
            }
            return 1;
        }
        if ((DatasetSorting)obj != null)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// The vector's contents are hashed through comp first, then sortInfo's hash is mixed in with
    /// the same shift-and-add step. Two instances holding equal elements in separate arrays
    /// therefore hash the same.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
        if (this != null)
        {
            int num = 0;
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortVector) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (sortInfo.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            return num;
        }
        return 0;
    }

    public sealed override int GetHashCode()
    {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// sortInfo must match under comp before the vectors are compared element by element with the
    /// same comparer.
    /// </summary>
    public bool Equals(DatasetSorting obj, IEqualityComparer comp)
    {
        if (this != null)
        {
            if (obj != null)
            {
                if (sortInfo.Equals(obj.sortInfo, comp))
                {
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, sortVector, obj.sortVector);
                }
                return false;
            }
            return false;
        }
        if (obj != null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The vectors are compared with F# structural equality, so distinct arrays holding the same
    /// integers count as equal.
    /// </summary>
    public bool Equals(DatasetSorting obj)
    {
        if (this != null)
        {
            if (obj != null)
            {
                if (sortInfo.Equals(obj.sortInfo))
                {
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(sortVector, obj.sortVector);
                }
                return false;
            }
            return false;
        }
        if (obj != null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns false for null or for any other type, without throwing.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
        var datasetSorting = obj as DatasetSorting;
        if (datasetSorting != null)
        {
            return Equals(datasetSorting);
        }
        return false;
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
        var datasetSorting = this;
        var datasetSorting2 = obj as DatasetSorting;
        if (datasetSorting2 != null)
        {
            return datasetSorting.Equals(datasetSorting2, comp);
        }
        return false;
    }
}
