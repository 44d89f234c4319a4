using System;
using System.Collections;
using System.Collections.Concurrent;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Profiling.Domain
{
    /// <summary>
    /// The profile of a dataset: its fields, the profile of each field by index (and of fields
    /// taken out of the view), the rows in view after filtering and sorting, the row filter and
    /// the sorting in force with the sortings computed so far. Each change gives a new record
    /// (DatasetProfileInfoModule); only the field profile dictionary is shared and filled in place.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class DatasetProfileInfo : IEquatable<DatasetProfileInfo>, IStructuralEquatable
    {
        internal readonly Field[] originalFields;
        internal readonly ConcurrentDictionary<int, FieldProfileInfo> fieldProfileInfos;
        internal readonly FSharpMap<int, FieldProfileInfo> removedFieldProfileInfos;
        internal readonly FSharpOption<int[]> viewVector;
        internal readonly FSharpOption<BitArrayInline> filterVector;
        internal readonly FSharpOption<DatasetSorting> sorting;
        internal readonly FSharpMap<int, DatasetSorting> cachedSortings;

        public DatasetProfileInfo(
            Field[] originalFields,
            ConcurrentDictionary<int, FieldProfileInfo> fieldProfileInfos,
            FSharpMap<int, FieldProfileInfo> removedFieldProfileInfos,
            FSharpOption<int[]> viewVector,
            FSharpOption<BitArrayInline> filterVector,
            FSharpOption<DatasetSorting> sorting,
            FSharpMap<int, DatasetSorting> cachedSortings)
        {
            this.originalFields = originalFields;
            this.fieldProfileInfos = fieldProfileInfos;
            this.removedFieldProfileInfos = removedFieldProfileInfos;
            this.viewVector = viewVector;
            this.filterVector = filterVector;
            this.sorting = sorting;
            this.cachedSortings = cachedSortings;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Field[] OriginalFields => originalFields;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public ConcurrentDictionary<int, FieldProfileInfo> FieldProfileInfos => fieldProfileInfos;

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public FSharpMap<int, FieldProfileInfo> RemovedFieldProfileInfos => removedFieldProfileInfos;

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public FSharpOption<int[]> ViewVector => viewVector;

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public FSharpOption<BitArrayInline> FilterVector => filterVector;

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public FSharpOption<DatasetSorting> Sorting => sorting;

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public FSharpMap<int, DatasetSorting> CachedSortings => cachedSortings;

        public int GetHashCode(IEqualityComparer comp) => DatasetProfileHasher.ComputeProfileHash(comp, this, null);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is DatasetProfileInfo other
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, originalFields, other.originalFields)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, fieldProfileInfos, other.fieldProfileInfos)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, removedFieldProfileInfos, other.removedFieldProfileInfos)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, viewVector, other.viewVector)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, filterVector, other.filterVector)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, sorting, other.sorting)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, cachedSortings, other.cachedSortings);

        public bool Equals(DatasetProfileInfo obj) => Equals(obj, LanguagePrimitives.GenericEqualityComparer);

        public override bool Equals(object obj) => obj is DatasetProfileInfo other && Equals(other);
    }
}
