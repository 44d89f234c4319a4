/*
 * Keeps a dataset profile's filter and sort state in step. Each field's optional selection bit
 * vector is ANDed into one dataset filter, and row indices are sorted by the decoded values of a
 * compressed column. These feed a view vector, which lists the original row indices to show, in
 * display order. The field info dictionary is shared by reference between successive
 * DatasetProfileInfo values and is changed in place, while the filter, sorting, view and cached
 * sortings are carried into newly built records. The closure classes hold the captured arguments
 * and task awaiters for the asynchronous sort path started by applySorting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices;
using Morph.FSContracts.Profiling.Domain;
using Ply;

namespace Morph.FSContracts.Profiling.Domain {
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class DatasetProfileInfoModule {

        [global::System.Serializable]
        internal sealed partial class ApplySortingClosure : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<DatasetProfileInfo>> {
            /// <summary>
            /// Cancellation token passed in to applySorting.
            /// </summary>
            public CancellationToken token;

            /// <summary>
            /// Requested sort, captured as given, including when it is None.
            /// </summary>
            public FSharpOption<SortInfo> newSortInfo;

            /// <summary>
            /// Profile the sort is applied to.
            /// </summary>
            public DatasetProfileInfo datasetProfileInfo;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ApplySortingClosure(CancellationToken token, FSharpOption<SortInfo> newSortInfo, DatasetProfileInfo datasetProfileInfo) : base() {
                this.token = token;
                this.newSortInfo = newSortInfo;
                this.datasetProfileInfo = datasetProfileInfo;
            }
        }

        [global::System.Serializable]
        internal sealed partial class SortingContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<DatasetProfileInfo>> {
            public DatasetProfileInfo datasetProfileInfo;
            /// <summary>
            /// Hidden from debugger windows; holds the pending sorting and view vector pair.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public TaskAwaiter<global::System.Tuple<FSharpOption<DatasetSorting>, FSharpOption<int[]>>> Awaiter;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal SortingContinuation(DatasetProfileInfo datasetProfileInfo, TaskAwaiter<global::System.Tuple<FSharpOption<DatasetSorting>, FSharpOption<int[]>>> awaiter) : base() {
                this.datasetProfileInfo = datasetProfileInfo;
                this.Awaiter = awaiter;
            }
        }

        [global::System.Serializable]
        internal sealed partial class SortAndViewClosure : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::System.Tuple<FSharpOption<DatasetSorting>, FSharpOption<int[]>>>> {
            /// <summary>
            /// Captured token, profile and sort request for building the sorting and its view
            /// vector.
            /// </summary>
            public CancellationToken token;

            public DatasetProfileInfo datasetProfileInfo;

            public SortInfo sortInfo;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal SortAndViewClosure(CancellationToken token, DatasetProfileInfo datasetProfileInfo, SortInfo sortInfo) : base() {
                this.token = token;
                this.datasetProfileInfo = datasetProfileInfo;
                this.sortInfo = sortInfo;
            }
        }

        [global::System.Serializable]
        internal sealed partial class ViewVectorContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Ply.Ply<global::System.Tuple<FSharpOption<DatasetSorting>, FSharpOption<int[]>>>> {
            /// <summary>
            /// Hidden from debugger windows; holds the pending sorted row index result.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public TaskAwaiter<FSharpOption<int[]>> Awaiter;

            public CancellationToken token;

            public DatasetProfileInfo datasetProfileInfo;

            public SortInfo sortInfo;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ViewVectorContinuation(CancellationToken token, DatasetProfileInfo datasetProfileInfo, SortInfo sortInfo, TaskAwaiter<FSharpOption<int[]>> awaiter) : base() {
                this.token = token;
                this.datasetProfileInfo = datasetProfileInfo;
                this.sortInfo = sortInfo;
                this.Awaiter = awaiter;
            }
        }

        /// <summary>
        /// Fold step that intersects filter vectors by ANDing each 32-bit word of `vector` into
        /// `accumulated` in place and returning that same instance, so the fold's seed is the only
        /// array written. `vector.Array` must be at least as long as `accumulated.Array`.
        /// </summary>
        [global::System.Serializable]
        internal sealed class FilterIntersector : OptimizedClosures.FSharpFunc<BitArrayInline, BitArrayInline, BitArrayInline> {

            public CancellationToken token;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal FilterIntersector(CancellationToken token) : base() {
                this.token = token;
            }
            public override BitArrayInline Invoke(BitArrayInline accumulated, BitArrayInline vector) {
                // Checked once per vector folded in, not once per word.
                this.token.ThrowIfCancellationRequested();
                int index = 0;
                for (; index < accumulated.Array.Length; index++) {
                    accumulated.Array[index] = accumulated.Array[index] & vector.Array[index];
                }
                return accumulated;
            }
        }

        /// <summary>
        /// Choose selector that yields a field's selection vector; fields whose vectorSelection is
        /// None are dropped, so only filtered fields take part.
        /// </summary>
        [global::System.Serializable]
        internal sealed class FilterVectorSelector : global::Microsoft.FSharp.Core.FSharpFunc<KeyValuePair<int, FieldProfileInfo>, FSharpOption<BitArrayInline>> {

            public CancellationToken token;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal FilterVectorSelector(CancellationToken token) : base() {
                this.token = token;
            }
            public override FSharpOption<BitArrayInline> Invoke(KeyValuePair<int, FieldProfileInfo> entry) {
                this.token.ThrowIfCancellationRequested();
                return entry.Value.vectorSelection;
            }
        }

        /// <summary>
        /// Holds the state captured for a background sort of one compressed column, so that
        /// CreateSortedIndices can be handed to Task.Run as a parameterless delegate.
        /// </summary>
        [global::System.Serializable, global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class SortedRowsComputation {

            public CancellationToken token;

            public Field field;

            public SortOrder sortOrder;

            public CompressedColumn compC;

            public SortedRowsComputation(CancellationToken token, Field field, SortOrder sortOrder, CompressedColumn compC) : base() {
                this.token = token;
                this.field = field;
                this.sortOrder = sortOrder;
                this.compC = compC;
            }
            /// <summary>
            /// Builds the identity permutation 0..Length-1 and sorts it with RowComparer, so the
            /// result lists original row indices in value order. For example, rows holding "c",
            /// "a", "b" sort ascending to [1, 2, 0].
            /// </summary>
            internal FSharpOption<int[]> CreateSortedIndices() {
                RowComparer comparer = new RowComparer(this.token, this.sortOrder, this.compC);
                int index;
                int length = this.field.Length;
                int[] indices;
                object[] args;
                string message;
                // A negative field length is rejected with an ArgumentException before any array
                // is allocated.
                if (length < 0) {
                    args = new object[3]{Microsoft.FSharp.Core.LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, global::FormatStringSource.awh(-1288353294), length};
                    message = string.Format(global::FormatStringSource.awh(-1288353282), args);
                    throw new global::System.ArgumentException(message, global::FormatStringSource.awh(-1288353294));
                } else {
                    indices = new int[length];
                    // The comparer is used as a curried two-argument function, which is the shape
                    // Array.sortWith expects.
                    FSharpFunc<int, FSharpFunc<int, int>> compare = comparer;
                    index = 0;
                    for (; index < indices.Length; index++) {
                        indices[index] = index;
                    }
                    // Array.sortWith returns a new sorted array; the result is always Some for a
                    // compressed column.
                    return FSharpOption<int[]>.Some(Microsoft.FSharp.Collections.ArrayModule.SortWith<int>(compare, indices));
                }
            }
        }

        /// <summary>
        /// Orders two row indices by the vocabulary entries their packed codes point to. Each row
        /// stores a BitWidth-bit code in a ulong array, and the code indexes compC.Vocabulary.
        /// </summary>
        [global::System.Serializable]
        internal sealed class RowComparer : OptimizedClosures.FSharpFunc<int, int, int> {

            public CancellationToken token;

            public SortOrder sortOrder;

            public CompressedColumn compC;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal RowComparer(CancellationToken token, SortOrder sortOrder, CompressedColumn compC) : base() {
                this.token = token;
                this.sortOrder = sortOrder;
                this.compC = compC;
            }
            /// <summary>
            /// Decodes the left row's code, then the right row's, with the same bit arithmetic used
            /// in getUniqueValueIndex.
            /// </summary>
            public override int Invoke(int left, int right) {
                CompressedBitArray vector = this.compC.Vector;
                unchecked {
                    // Casting to ulong turns a negative index into a huge value, so the single
                    // bounds check rejects both negative and too-large rows.
                    ulong position = (ulong)left;
                    if (position >= vector.CountUL)
                        throw new System.IndexOutOfRangeException();

                    // Bit position of the code: for width 5 and row 13 the offset is 65, giving
                    // word 1 and shift 1.
                    ulong bitOffset = position * vector.BitWidthUL;
                    int shift = (int)(bitOffset & 63ul);
                    int word = (int)(bitOffset >> 6);
                    ulong[] words = vector.Array;

                    ulong mask = vector.Mask;
                    int bitWidth = vector.BitWidth;
                    int remaining = 64 - shift;
                    int leftCode;
                    // The code crosses into the next word. For width 5 and row 12 the offset is
                    // 60, shift 60, remaining 4 and overflow 1, so 4 low bits come from this word
                    // and 1 high bit from the next, shifted left by 4.
                    if (bitWidth > remaining) {
                        // A right shift by `shift` leaves exactly `remaining` meaningful bits, so
                        // the low part needs no mask.
                        ulong low = words[word] >> shift;
                        ulong next = words[word + 1];
                        int overflow = bitWidth - remaining;
                        ulong high = next & ((1ul << overflow) - 1ul);
                        ulong combined = low | (high << remaining);
                        leftCode = (int)(combined);
                    }
                    else {
                        // The code fits in one word, and the mask keeps only its BitWidth low
                        // bits.
                        ulong value = words[word] >> shift & mask;
                        leftCode = (int)(value);
                    }
                    // The vector is read again and the right row is decoded in exactly the same
                    // way.
                    vector = this.compC.Vector;
                    position = (ulong)right;
                    if (position >= vector.CountUL)
                        throw new System.IndexOutOfRangeException();

                    bitOffset = position * vector.BitWidthUL;
                    shift = (int)(bitOffset & 63ul);
                    word = (int)(bitOffset >> 6);
                    words = vector.Array;

                    mask = vector.Mask;
                    bitWidth = vector.BitWidth;
                    remaining = 64 - shift;

                    int rightCode;
                    if (bitWidth > remaining) {
                        ulong low = words[word] >> shift;
                        ulong next = words[word + 1];
                        int overflow = bitWidth - remaining;
                        ulong high = next & ((1ul << overflow) - 1ul);
                        ulong combined = low | (high << remaining);
                        rightCode = (int)(combined);
                    }
                    else {
                        ulong value = words[word] >> shift & mask;
                        rightCode = (int)(value);
                    }
                    // Cancellation is checked on every comparison, so a long sort can be stopped;
                    // the exception leaves Array.sortWith and faults the Task.Run task.
                    this.token.ThrowIfCancellationRequested();
                    // Equal codes mean equal values, so the vocabulary lookup is skipped.
                    if (leftCode == rightCode)
                        return 0;

                    // Ascending order compares the vocabulary entries directly.
                    if (!this.sortOrder.IsDesc)
                        return this.compC.Vocabulary[leftCode].CompareTo(this.compC.Vocabulary[rightCode]);

                    // Descending order swaps the operands instead of negating the result.
                    return this.compC.Vocabulary[rightCode].CompareTo(this.compC.Vocabulary[leftCode]);
                }
            }
        }

        /// <summary>
        /// Sorting depends on the column kind. A compressed column is sorted on a thread-pool task.
        /// A constant column yields an already completed None, because all its rows are equal and
        /// no order is needed. Any other column kind goes to Helper.systemfail.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1, 1})]
        internal static Task<FSharpOption<int[]>> SortRowIndicesAsync(CancellationToken token, Field field, SortOrder sortOrder) {
            global::Morph.FSContracts.ColumnBase column = field.Column;
            if (column is global::Morph.FSContracts.CompressedColumn) {
                CompressedColumn compressed = (global::Morph.FSContracts.CompressedColumn)column;
                return Task.Run<FSharpOption<int[]>>(new global::System.Func<FSharpOption<int[]>>(new SortedRowsComputation(token, field, sortOrder, compressed).CreateSortedIndices));
            }
            if (column is global::Morph.FSContracts.ConstantColumn)
                return Task.FromResult<FSharpOption<int[]>>(null);

            return Helper.systemfail<Task<FSharpOption<int[]>>>(global::FormatStringSource.awh(-1288353789));
        }

        /// <summary>
        /// Intersects every field's selection vector into one filter. It returns None when no field
        /// has a selection, which means nothing is filtered out.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1})]
        internal static FSharpOption<BitArrayInline> CombineFieldFilters(CancellationToken token, DatasetProfileInfo datasetProfileInfo) {
            ConcurrentDictionary<int, FieldProfileInfo> fieldInfos = datasetProfileInfo.fieldProfileInfos;
            FSharpFunc<KeyValuePair<int, FieldProfileInfo>, FSharpOption<BitArrayInline>> selector = new FilterVectorSelector(token);
            IEnumerable<KeyValuePair<int, FieldProfileInfo>> entries = fieldInfos;
            BitArrayInline[] vectors = SeqModule.ToArray<BitArrayInline>(SeqModule.Choose<KeyValuePair<int, FieldProfileInfo>, BitArrayInline>(selector, entries));
            if (Microsoft.FSharp.Collections.ArrayModule.IsEmpty<BitArrayInline>(vectors))
                return null;

            // Row count comes from the original fields, so the seed spans every row of the
            // dataset.
            int rowCount = DatasetModule.length(datasetProfileInfo.originalFields);
            int wordCount;
            if (rowCount > 0) {
                // Number of 32-bit words needed: 70 rows gives ((69 >> 5) + 1) = 3 words. Zero
                // rows gives zero words.
                wordCount = (rowCount - 1 >> 5) + 1;
            }
            else {
                wordCount = 0;
            }
            // The all-ones seed makes the AND fold start from all rows selected. Bits past
            // rowCount in the last word are also set, and calculateViewVector ignores them by
            // using Length.
            BitArrayInline allRows = new BitArrayInline(Microsoft.FSharp.Collections.ArrayModule.Create<uint>(wordCount, uint.MaxValue), rowCount);
            FSharpFunc<BitArrayInline, FSharpFunc<BitArrayInline, BitArrayInline>> intersect = new FilterIntersector(token);
            // The fold writes only into allRows, so the fields' own selection vectors are left
            // unchanged.
            return FSharpOption<BitArrayInline>.Some(Microsoft.FSharp.Collections.ArrayModule.Fold<BitArrayInline, BitArrayInline>(intersect, allRows, vectors));
        }

        /// <summary>
        /// Wraps an optional sorted row array into a DatasetSorting tagged with sortInfo, keeping
        /// None as None. It computes the matching view vector against the profile's current filter
        /// and returns both as an already completed Ply.
        /// </summary>
        internal static Ply<Tuple<FSharpOption<DatasetSorting>, FSharpOption<int[]>>> ComputeSortAndView(CancellationToken token, DatasetProfileInfo datasetProfileInfo, SortInfo sortInfo, FSharpOption<int[]> sortVector) {
            FSharpOption<DatasetSorting> sorting;
            if (sortVector == null) {
                sorting = null;
            }
            else {
                int[] indices = sortVector.Value;
                sorting = FSharpOption<DatasetSorting>.Some(new DatasetSorting(sortInfo, indices));
            }
            // The filter is reused as it stands; sorting does not recompute it.
            FSharpOption<int[]> viewVector = calculateViewVector(token, datasetProfileInfo.filterVector, sorting);
            return new Ply<Tuple<FSharpOption<DatasetSorting>, FSharpOption<int[]>>>(new Tuple<FSharpOption<DatasetSorting>, FSharpOption<int[]>>(sorting, viewVector));
        }

        /// <summary>
        /// Builds the next profile with the new sorting and view vector, keeping the field infos,
        /// removed infos and filter.
        /// </summary>
        internal static Ply<DatasetProfileInfo> ApplySortState(DatasetProfileInfo datasetProfileInfo, FSharpOption<DatasetSorting> sorting, FSharpOption<int[]> viewVector) {
            FSharpMap<int, DatasetSorting> cachedSortings = datasetProfileInfo.cachedSortings;
            if (sorting != null) {
                DatasetSorting current = sorting.Value;
                // A sorting is cached per field index only when none is stored yet, so the first
                // sorting cached for a field is kept.
                if (!cachedSortings.ContainsKey(current.sortInfo.fieldIndex)) {
                    cachedSortings = cachedSortings.Add(current.sortInfo.fieldIndex, current);
                }
            }
            // With a None sorting, the current sorting is cleared and the cache is left as it was.
            return new Ply<DatasetProfileInfo>(new DatasetProfileInfo(datasetProfileInfo.originalFields, datasetProfileInfo.fieldProfileInfos, datasetProfileInfo.removedFieldProfileInfos, viewVector, datasetProfileInfo.filterVector, sorting, cachedSortings));
        }

        /// <summary>
        /// Derives the ordered list of visible original rows. No filter and no sort gives None,
        /// meaning identity order. A sort alone returns the sort vector array itself. A filter
        /// alone gives the ascending indices of set bits. Filter and sort together keep the sort
        /// order and drop the unset rows.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1, 1})]
        public static FSharpOption<int[]> calculateViewVector(CancellationToken token, FSharpOption<BitArrayInline> filterVector, FSharpOption<DatasetSorting> sorting) {
            if (filterVector == null) {
                if (sorting == null)
                    return null;

                return FSharpOption<int[]>.Some(sorting.Value.sortVector);
            }
            BitArrayInline filter = filterVector.Value;
            int trueCount = BitArrayInlineModule.GetTrueCount(filter);
            // Capacity is the number of set bits, which is the largest count the filter can yield.
            List<int> rows = new List<int>(trueCount);
            int row;
            if (sorting == null) {
                row = 0;
                int wordIndex = 0;
                // Every word except the last is scanned for all 32 bits. With 70 rows and 3 words,
                // words 0 and 1 are scanned and `row` ends at 64.
                int lastFullWord = filter.Array.Length - 2;
                if (lastFullWord >= wordIndex) {
                    do {
                        token.ThrowIfCancellationRequested();
                        uint bits = filter.Array[wordIndex];

                        int bit = 0;
                        for (; bit < 32; bit++) {
                            // Casting to int lets bit 31 be tested through the negative value of 1
                            // << 31.
                            if (((int)bits & 1 << bit) != 0) {
                                rows.Add(row);
                            }
                            row++;
                        }
                        wordIndex++;
                    }
                    while (wordIndex != lastFullWord + 1);
                }
                // The last word is scanned only up to the final valid row. For 70 rows, lastBit =
                // 70 - 1 - 64 = 5, so bits 0..5 give rows 64..69 and the padding bits are ignored.
                int lastBit = filter.Length - 1 - row;
                int lastWord = filter.Array.Length - 1;
                int tailBit = 0;
                // With zero rows, lastBit is -1 and the loop is skipped, so the invalid lastWord
                // index is never read.
                if (lastBit >= tailBit) {
                    do {
                        if (((int)filter.Array[lastWord] & 1 << tailBit) != 0) {
                            rows.Add(row);
                        }
                        row = row + 1;
                        tailBit = tailBit + 1;
                    }
                    while (tailBit != lastBit + 1);
                }
                return FSharpOption<int[]>.Some(rows.ToArray());
            }
            // Walking the sort vector keeps its order and includes only rows whose filter bit is
            // set.
            DatasetSorting datasetSorting = sorting.Value;
            int position = 0;
            for (; position < datasetSorting.sortVector.Length; position++) {
                token.ThrowIfCancellationRequested();
                row = datasetSorting.sortVector[position];
                // Row 37 maps to word 37 >> 5 = 1 and bit 37 & 31 = 5.
                uint word = filter.Array[row >> 5];
                int bitIndex = row & 31;
                if (((int)word & 1 << bitIndex) != 0) {
                    rows.Add(row);
                }
            }
            return FSharpOption<int[]>.Some(rows.ToArray());
        }

        /// <summary>
        /// Rebuilds the dataset filter from all current field selections and recomputes the view
        /// vector under the existing sorting; the sorting and cached sortings are carried over
        /// unchanged.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1})]
        public static DatasetProfileInfo applyFilters(CancellationToken token, DatasetProfileInfo datasetProfileInfo) {
            FSharpOption<BitArrayInline> filterVector = CombineFieldFilters(token, datasetProfileInfo);
            return new DatasetProfileInfo(datasetProfileInfo.originalFields, datasetProfileInfo.fieldProfileInfos, datasetProfileInfo.removedFieldProfileInfos, calculateViewVector(token, filterVector, datasetProfileInfo.sorting), filterVector, datasetProfileInfo.sorting, datasetProfileInfo.cachedSortings);
        }

        /// <summary>
        /// Starts the asynchronous sort through Ply's runAsTask with a closure that holds the
        /// token, the requested sort and the profile; the task's result is the next profile.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1, 1})]
        public static Task<DatasetProfileInfo> applySorting(CancellationToken token, FSharpOption<SortInfo> newSortInfo, DatasetProfileInfo datasetProfileInfo) {
            return TplPrimitives.runAsTask<DatasetProfileInfo>(new ApplySortingClosure(token, newSortInfo, datasetProfileInfo));
        }

        /// <summary>
        /// True only when the field has an info and that info carries a selection vector; fields
        /// without an info give false.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1})]
        public static bool hasSelectedFilterValues(int fieldIndex, DatasetProfileInfo datasetProfileInfo) {
            FieldProfileInfo fieldInfo;
            if (datasetProfileInfo.fieldProfileInfos.TryGetValue(fieldIndex, out fieldInfo)) {
                return fieldInfo.vectorSelection != null;
            }
            return false;
        }

        /// <summary>
        /// Moves a field's info out of the shared concurrent dictionary and into the immutable
        /// removed map so createFieldInfo can restore it later. The dictionary is changed in place
        /// and is seen by the old record too. If the field has no info, the input is returned as
        /// is. The filter and view are not recomputed here.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1})]
        public static DatasetProfileInfo removeFieldInfo(int fieldIndex, DatasetProfileInfo datasetProfileInfo) {
            FieldProfileInfo removed;
            if (datasetProfileInfo.fieldProfileInfos.TryRemove(fieldIndex, out removed)) {
                global::Morph.FSContracts.Field[] fields = datasetProfileInfo.originalFields;
                global::System.Collections.Concurrent.ConcurrentDictionary<int, FieldProfileInfo> fieldInfos = datasetProfileInfo.fieldProfileInfos;
                FSharpMap<int, FieldProfileInfo> removedInfos = datasetProfileInfo.removedFieldProfileInfos;
                return new DatasetProfileInfo(fields, fieldInfos, removedInfos.Add(fieldIndex, removed), datasetProfileInfo.viewVector, datasetProfileInfo.filterVector, datasetProfileInfo.sorting, datasetProfileInfo.cachedSortings);
            }
            return datasetProfileInfo;
        }

        /// <summary>
        /// Gives a field an info in the shared dictionary. A stashed removed info is reset against
        /// the current view vector and put back, or a fresh info is created from the field.
        /// Indexing originalFields first makes an out-of-range index throw before anything changes.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1, 1})]
        public static DatasetProfileInfo createFieldInfo(CancellationToken token, int fieldIndex, DatasetProfileInfo datasetProfileInfo) {
            FieldProfileInfo fieldInfo;
            FSharpOption<DatasetProfileInfo> restored;
            Field field = datasetProfileInfo.originalFields[fieldIndex];
            FSharpOption<FieldProfileInfo> removedInfo = MapModule.TryFind<int, FieldProfileInfo>(fieldIndex, datasetProfileInfo.removedFieldProfileInfos);
            if (removedInfo == null)
                restored = null;
            else {
                fieldInfo = removedInfo.Value;
                FieldProfileInfo resetInfo = FieldProfileInfoModule.reset(token, datasetProfileInfo.viewVector, fieldInfo);
                datasetProfileInfo.fieldProfileInfos[fieldIndex] = resetInfo;
                // Restoring also drops the field from the removed map, so a new record is needed;
                // the create path only writes to the dictionary and returns the same instance.
                restored = FSharpOption<DatasetProfileInfo>.Some(new DatasetProfileInfo(datasetProfileInfo.originalFields, datasetProfileInfo.fieldProfileInfos, datasetProfileInfo.removedFieldProfileInfos.Remove(fieldIndex), datasetProfileInfo.viewVector, datasetProfileInfo.filterVector, datasetProfileInfo.sorting, datasetProfileInfo.cachedSortings));
            }
            if (restored == null) {
                fieldInfo = FieldProfileInfoModule.create(token, datasetProfileInfo.viewVector, field);
                datasetProfileInfo.fieldProfileInfos[fieldIndex] = fieldInfo;
                return datasetProfileInfo;
            }
            else {
                return restored.Value;
            }
        }

        /// <summary>
        /// Replaces the field's info with one whose unique-value selection is updated. The
        /// dictionary indexer throws if the field has no info. The dataset filter and view vector
        /// stay as they are until applyFilters runs.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1, 1, 1})]
        public static DatasetProfileInfo selectUniqueValues(CancellationToken token, VocabularySelection uniqueValuesSelection, int fieldIndex, DatasetProfileInfo datasetProfileInfo) {
            datasetProfileInfo.fieldProfileInfos[fieldIndex] = FieldProfileInfoModule.selectUniqueValues(token, uniqueValuesSelection, datasetProfileInfo.fieldProfileInfos[fieldIndex]);
            return datasetProfileInfo;
        }

        /// <summary>
        /// Recomputes a field's info against the current view vector, in place. The return value
        /// tells whether the field had an info to refresh.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1, 1})]
        public static bool updateCount(CancellationToken token, int fieldIndex, DatasetProfileInfo datasetProfileInfo) {
            FieldProfileInfo fieldInfo;
            bool found = datasetProfileInfo.fieldProfileInfos.TryGetValue(fieldIndex, out fieldInfo);
            if (found) {
                datasetProfileInfo.fieldProfileInfos[fieldIndex] = FieldProfileInfoModule.applyViewSelectionVector(token, datasetProfileInfo.viewVector, fieldInfo);
            }
            return found;
        }

        /// <summary>
        /// Maps a row position in the current view to its original row, then decodes that row's
        /// vocabulary code for the field. For example, with viewVector [4, 1, 7], position 2 reads
        /// row 7. Without a view vector, the position is used directly as the row.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1, 1})]
        public static int getUniqueValueIndex(int filteredRowIndex, int fieldIndex, DatasetProfileInfo datasetProfileInfo) {
            CompressedBitArray vector;
            global::Morph.FSContracts.ColumnBase column;
            int shift, word;

            ulong[] words;
            int remaining;
            FSharpOption<int> mappedRow = datasetProfileInfo.viewVector != null ? FSharpOption<int>.Some(datasetProfileInfo.viewVector.Value[filteredRowIndex]) : null;
            int rowIndex = mappedRow != null ? mappedRow.Value : filteredRowIndex;
            column = datasetProfileInfo.originalFields[fieldIndex].Column;
            // A constant column has one value for every row, so its code is always 0.
            if (column is global::Morph.FSContracts.ConstantColumn) {
                return 0;
            }
            if (!(column is global::Morph.FSContracts.CompressedColumn)) {
                return Helper.systemfail<int>(global::FormatStringSource.awh(-1288353789));
            }
            CompressedColumn compressed = (global::Morph.FSContracts.CompressedColumn)column;
            vector = compressed.Vector;
            unchecked {
                // Same packed-code decoding as RowComparer: the unsigned cast catches negative
                // rows, and codes that cross a 64-bit word boundary are joined from two words.
                ulong position = (ulong)rowIndex;
                if (position >= vector.CountUL)
                    throw new System.IndexOutOfRangeException();

                ulong bitOffset = position * vector.BitWidthUL;
                shift = (int)(bitOffset & 63ul);
                word = (int)(bitOffset >> 6);
                words = vector.Array;
                ulong mask = vector.Mask;
                int bitWidth = vector.BitWidth;
                remaining = 64 - shift;
                ulong value;
                if (bitWidth > remaining) {
                    ulong low = words[word] >> shift;
                    ulong next = words[word + 1];
                    ulong high;
                    int overflow = bitWidth - remaining;
                    high = next & ((1ul << overflow) - 1ul);
                    value = (low | (high << remaining));
                }
                else {
                    value = words[word] >> shift & mask;
                }
                return (int)(value);
            }
        }
    }
}
