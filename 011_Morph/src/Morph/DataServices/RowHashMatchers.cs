/*
 * Two matcher structs index the rows of one dataset by hash and answer queries about rows of a
 * base dataset: whether a match exists, one matching row, or all matching rows.
 * RowHashMatcherForTwoColumns pairs two compressed columns, hashing and comparing through
 * ComperssedColumnRowEq. RowHashMatcherGeneric hashes whole rows with DatasetModule.GetRowHash and
 * compares them cell by cell. Each lookup computes the base row's hash, then passes the struct
 * itself by ref to the RowHashMap, together with its CheckPair. The map is built once in the
 * constructor. The remaining members give both structs field-wise structural equality and hashing.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.DataServices.Aux;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;

namespace Morph.DataServices;

[Serializable]
[Struct]
[CompilationMapping(SourceConstructFlags.RecordType)]
public struct RowHashMatcherForTwoColumns
    : IEquatable<RowHashMatcherForTwoColumns>, IStructuralEquatable, IDatasetHashRowFinder
{
    /// <summary>
    /// Compares a row of the base column with a row of the hashed column and supplies base-row
    /// hashes.
    /// </summary>
    public ComperssedColumnRowEq RowComparer;
    /// <summary>
    /// Indexes only the hashed column's rows, keyed by their cell hash.
    /// </summary>
    public RowHashMap HashMap;

    public RowHashMatcherForTwoColumns(CompressedColumn baseColumn,
        CompressedColumn hashedColumn,
        CancellationToken token)
    {
        RowComparer = new ComperssedColumnRowEq(baseColumn, hashedColumn);
        HashMap = RowHash.initForSingleColumn(token, hashedColumn);
    }

    /// <inheritdoc />
    public int GetHashCode(IEqualityComparer comp)
    {
        // Each step adds a fixed constant, the field's hash, and a mix of the running value
        // (shifted left 6 plus shifted right 2). The first step starts from 0, so it reduces to
        // the constant plus HashMap's hash. The order is HashMap, then RowComparer.
        var i1 = 0;
        var num1 = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, HashMap);
        i1 = unchecked(-1640531527 + num1 + ((i1 << 6) + (i1 >> 2)));
        var num2 = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, RowComparer);
        i1 = unchecked(-1640531527 + num2 + ((i1 << 6) + (i1 >> 2)));
        return i1;
    }

    public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <inheritdoc />
    public bool Equals(RowHashMatcherForTwoColumns obj,
        IEqualityComparer comp)
    {
        // RowComparer is compared first, and HashMap is compared only if it matched.
        var cmp = LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp,
            RowComparer,
            obj.RowComparer);

        return
            cmp &&
            LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, HashMap, obj.HashMap);
    }

    /// <inheritdoc />
    public bool Equals(object obj,
        IEqualityComparer comp)
    {
        // Any object that is not this struct type is unequal.
        if (obj is RowHashMatcherForTwoColumns rowHashMatcherForTwoColumns)
            return
                Equals(rowHashMatcherForTwoColumns,
                comp);

        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool ExistsImpl(int row)
    {
        // The base row is hashed through RowComparer, and the map then looks up indexed rows under
        // that hash. The struct is passed by ref, so it is not copied for the call.
        var hash = RowComparer.GetBaseHash(row);
        return HashMap.Exists(ref this, hash, row);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    bool IDatasetHashRowFinder.Exists(int a)
        => ExistsImpl(a);

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    int IDatasetHashRowFinder.Find(int a)
    {
        var hash = RowComparer.GetBaseHash(a);
        return HashMap.FindAny(ref this, hash, a);
    }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    int IDatasetHashRowFinder.FindAll(int a,
        ref int[] b)
    {
        // The buffer is passed by ref, so the map may replace it with another array. The int
        // result is the match count.
        var hash = RowComparer.GetBaseHash(a);
        return HashMap.FindAll(ref this, hash, a, ref b);
    }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    bool ITwoRowsMapPredicate.CheckPair(int a,
        int b) => RowComparer.RowEquals(a, b);

    /// <inheritdoc />
    public bool Equals(RowHashMatcherForTwoColumns obj)
    {
        // Same field order as the comparer overload, using F# ER equality semantics.
        var cmp = LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(RowComparer,
            obj.RowComparer);

        return
            cmp &&
            LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(HashMap, obj.HashMap);
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        if (obj is RowHashMatcherForTwoColumns rowHashMatcherForTwoColumns)
            return Equals(rowHashMatcherForTwoColumns);

        return false;
    }
}

[Serializable]
[Struct]
[CompilationMapping(SourceConstructFlags.RecordType)]
public struct RowHashMatcherGeneric
    : IEquatable<RowHashMatcherGeneric>, IStructuralEquatable, IDatasetHashRowFinder
{
    /// <summary>
    /// Rows whose matches are searched for. Its field count sets DatasetWidth.
    /// </summary>
    public Field[] BaseDataset;
    /// <summary>
    /// Dataset whose rows the HashMap indexes. It needs at least DatasetWidth fields.
    /// </summary>
    public Field[] HashDataset;
    public RowHashMap HashMap;
    /// <summary>
    /// Column count compared by CheckImpl. It is taken from the base dataset, not the hashed one.
    /// </summary>
    public int DatasetWidth;

    public RowHashMatcherGeneric(Field[] baseDataset,
        Field[] hashDset,
        CancellationToken token)
    {
        BaseDataset = baseDataset;
        HashDataset = hashDset;
        // The map is built over the hashed dataset's rows only, once, here.
        HashMap = Morph.DataServices.RowHash.init(token, hashDset);
        DatasetWidth = baseDataset.Length;
    }

    /// <inheritdoc />
    public int GetHashCode(IEqualityComparer comp)
    {
        // Fields are mixed in the order DatasetWidth, HashMap, HashDataset, BaseDataset. Each step
        // adds a constant, the field hash and the shifted running value.
        var i1 = 0;
        i1 = unchecked(-1640531527 + DatasetWidth + ((i1 << 6) + (i1 >> 2)));
        var num1 = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, HashMap);
        i1 = unchecked(-1640531527 + num1 + ((i1 << 6) + (i1 >> 2)));
        var num2 = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, HashDataset);
        i1 = unchecked(-1640531527 + num2 + ((i1 << 6) + (i1 >> 2)));
        var num3 = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, BaseDataset);
        i1 = unchecked(-1640531527 + num3 + ((i1 << 6) + (i1 >> 2)));
        return i1;
    }

    public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <inheritdoc />
    public bool Equals(RowHashMatcherGeneric obj,
        IEqualityComparer comp)
    {
        // Fields are checked in the order BaseDataset, HashDataset, HashMap, DatasetWidth,
        // returning false at the first difference.
        var cmp =
            LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp,
                BaseDataset,
                obj.BaseDataset);

        if (!cmp)
            return false;

        cmp = LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp,
            HashDataset,
            obj.HashDataset);

        if (!cmp)
            return false;

        cmp =
            LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp,
                HashMap,
                obj.HashMap);

        if (!cmp)
            return false;

        return DatasetWidth == obj.DatasetWidth;
    }

    /// <inheritdoc />
    public bool Equals(object obj,
        IEqualityComparer comp)
    {
        if (obj is RowHashMatcherGeneric rowEqGeneric)
            return Equals(rowEqGeneric,
                comp);

        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int RowHash(int row)
        => DatasetModule.GetRowHash(row, BaseDataset);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int FindAllNoAlloc(int row,
        ref int[] buffer)
    {
        var hash = DatasetModule.GetRowHash(row, BaseDataset);
        return HashMap.FindAll(ref this, hash, row, ref buffer);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool ExistsImpl(int row)
    {
        var hash = DatasetModule.GetRowHash(row, BaseDataset);
        return HashMap.Exists(ref this, hash, row);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CheckImpl(int row,
        int auxRowIndex)
    {
        var result = 0;
        while (result < DatasetWidth &&
            HashDataset[result][auxRowIndex].Equals(BaseDataset[result][row],
            LanguagePrimitives.GenericEqualityComparer))
        {
            result++;
        }

        return result == DatasetWidth;
    }

    /// <summary>
    /// The method starts from an empty buffer and lets FindAllNoAlloc supply one. The count is
    /// clamped to the buffer length and to zero, then that prefix is copied. A count of 3 with a
    /// buffer of length 8 returns 3 entries. A count of 0 or less returns an empty array.
    /// </summary>
    public int[] FindAllAsArray(int row)
    {
        var buffer = Array.Empty<int>();
        var result = FindAllNoAlloc(row, ref buffer);
        if (result > 0)
        {
            var len = Math.Min(result, buffer.Length);
            var result1 = Math.Max(0, len);
            var output = new int[result1];
            for (var j = 0; j < result1; j++)
            {
                output[j] = buffer[j];
            }

            return output;
        }

        return Array.Empty<int>();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    bool IDatasetHashRowFinder.Exists(int a)
        => ExistsImpl(a);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    int IDatasetHashRowFinder.Find(int a)
    {
        // Same hashing as ExistsImpl, but the map returns one matching row index.
        var hash = DatasetModule.GetRowHash(a, BaseDataset);
        return HashMap.FindAny(ref this, hash, a);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    int IDatasetHashRowFinder.FindAll(int a,
        ref int[] b)
    {
        var hash = DatasetModule.GetRowHash(a, BaseDataset);
        return HashMap.FindAll(ref this, hash, a, ref b);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    bool ITwoRowsMapPredicate.CheckPair(int a,
        int b) => CheckImpl(a, b);

    /// <inheritdoc />
    public bool Equals(RowHashMatcherGeneric obj)
    {
        // Same checks and order as the comparer overload, using F# ER equality.
        var cmp =
            LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(BaseDataset,
                obj.BaseDataset);

        if (!cmp)
            return false;

        cmp = LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(HashDataset,
            obj.HashDataset);

        if (!cmp)
            return false;

        cmp = LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(HashMap, obj.HashMap);
        if (!cmp)
            return false;

        return DatasetWidth == obj.DatasetWidth;
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        if (obj is RowHashMatcherGeneric rowEqGeneric)
            return Equals(rowEqGeneric);

        return false;
    }
}
