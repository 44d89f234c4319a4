using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.DataServices.Profiling;
using Morph.FSContracts.Profiling.Views;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace Morph.CSContracts.Facets
{
    /// <summary>
    /// Helpers for facet selection and live counts. Vocabulary indices are used as bit positions in
    /// a selection BitSet and as positions in the count arrays.
    /// </summary>
    public static class FacetUtils
    {
        /// <summary>
        /// Throws an exception with the given message.
        /// </summary>
        /// <param name="msg"></param>
        /// <exception cref="Exception"></exception>
        public static void FailWithMsg(string msg)
        {
            // This always throws, so callers never return normally from it.
            throw new Exception(msg);
        }

        /// <summary>
        /// Converts BitVector to a pure struct object for the sake of abstractions in the inner loop
        /// </summary>
        /// <param name="bitArray"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static BitVectorData ToBitVectorData(this CompressedBitArray bitArray)
        {
            // Copies the array, bit width and length into a struct so the counting loop can take
            // it by value. The width is narrowed to a byte.
            return new(bitArray.Array, (byte)bitArray.BitWidth, bitArray.Length);
        }

        /// <summary>
        /// Converts a selection mode to a selection operation
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static SelectOperation ToSelectOperation(this SelectionMode mode)
        {
            // Modes without data are singletons and are matched by reference. Modes that carry
            // data are matched by type. UnselectAll maps to None.
            if (ReferenceEquals(mode, SelectionMode.All)) return new SelectOperation.All();
            if (ReferenceEquals(mode, SelectionMode.Possible)) return new SelectOperation.Possible();
            if (ReferenceEquals(mode, SelectionMode.UnselectAll)) return new SelectOperation.None();
            if (ReferenceEquals(mode, SelectionMode.Excluded)) return new SelectOperation.Excluded();
            if (mode is SelectionMode.Rows rws) return new SelectOperation.ManyRows { RowNumbers = rws.Item };
            if (mode is SelectionMode.Row row) return new SelectOperation.SingleRow { Row = row.Item1, Selected = row.Item2 };
            if (mode is SelectionMode.PossibleAbove ab) return new SelectOperation.PossibleAbove { Row = ab.Item1 };
            if (mode is SelectionMode.PossibleBelow bl) return new SelectOperation.PossibleBelow { Row = bl.Item1 };

            if (mode is SelectionMode.TableMetadataSelection me)
                return new SelectOperation.ProfileSelection()
                {
                    Kind = me.metadataSelection,
                    Inverted = ReferenceEquals(me.metadataSelectionMode, TableMetadataSelectionMode.Inverted)
                };
            // Any mode not matched above ends here instead of being ignored.
            throw new ArgumentException("Selection mode exists but cannot be matched: " + mode, nameof(mode));
        }
        /// <summary>
        /// Creates a proxy for a field using the correct type of vocabulary type (compact vs non-compact)
        /// </summary>
        /// <param name="fld"></param>
        /// <param name="memoryCache"></param>
        /// <returns></returns>
        public static IFacetFieldProxy CreateProxyForField(Field fld, IFacetMemoryCache memoryCache)
        {
            // A null cache is replaced with NoMemoryCache.Instance, so a proxy always receives a
            // cache. Only a CompressedColumn whose vocabulary is not exact gets the non-exact
            // proxy; every other column gets the exact one.
            memoryCache = memoryCache ?? NoMemoryCache.Instance;
            return fld.Column is CompressedColumn colX && !colX.IsVocabularyExact
                ? new NonExactFieldProxy(fld, memoryCache)
                : new ExactFieldProxy(fld, memoryCache);
        }

        /// <summary>
        /// WARNING: Modifies array in-place
        /// </summary>
        /// <param name="array"></param>
        /// <param name="startIdx"></param>
        public static void FillWithIndices(Span<int> array, int startIdx = 0)
        {
            for (int i = 0; i < array.Length; ++i)
            {
                // For example, length 3 with startIdx 5 gives 5, 6, 7.
                array[i] = startIdx + i;
            }
        }

        /// <summary>
        /// Return the range [startIdx, startIdx+size)
        /// </summary>
        /// <param name="size"></param>
        /// <param name="startIdx"></param>
        /// <returns></returns>
        public static int[] IndexArray(int size, int startIdx = 0)
        {
            // A size of 0 returns the shared empty array. A negative size makes the array
            // allocation throw.
            if (size == 0) return Array.Empty<int>();
            int[] result = new int[size];
            FillWithIndices(result, startIdx);
            return result;
        }

        /// <summary>
        /// Reverses a stretch of an int array.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="startOffset"></param>
        public static void ReverseArrayInPlace(int[] array, int startOffset)
        {
            // This reverses from startOffset to the end of the array. An offset equal to the
            // length reverses nothing, and a larger offset throws.
            ReverseSpanInPlace(array.AsSpan(startOffset));
        }

        /// <summary>
        /// Reverses a stretch of an span.
        /// </summary>
        /// <param name="array"></param>
        public static void ReverseSpanInPlace(Span<int> array)
        {
            // With an odd length the middle element stays in place. For example, 1,2,3,4,5 becomes
            // 5,4,3,2,1.
            for (int i = 0, j = array.Length - 1; i < j; ++i, --j)
            {
                (array[i], array[j]) = (array[j], array[i]);
            }
        }

        /// <summary>
        /// Resets the "live" occurrences counts in the proxy.
        /// </summary>
        /// <param name="proxy"></param>
        public static void ResetFieldVocabCounts(IFacetFieldProxy proxy)
        {
            // If either array is null this does nothing. Otherwise it assumes CurrentCounts is at
            // least as long as TotalCounts.
            if (proxy.CurrentCounts == null || proxy.TotalCounts == null) return;
            // reset the counts 
            for (int i = 0; i < proxy.TotalCounts.Length; ++i) proxy.CurrentCounts[i] = proxy.TotalCounts[i];
        }

        /// <summary>
        /// Harness for accumulation after performing a selection _on another proxy_.
        /// 
        /// Counts the in this proxy, according to the selection in the other proxy
        /// </summary>
        /// <param name="proxy"></param>
        /// <param name="projection"></param>
        /// <param name="token"></param>
        public static void UpdateVocabCountsWithProjection(IFacetFieldProxy proxy, System.Span<int> projection, CancellationToken token)
        {
            if (proxy.CurrentCounts == null) return;
            if (proxy.UsedVocabularySize == 0) return;
            // With only one vocabulary entry, every projected row must belong to it. Its count is
            // therefore the projection length, and the bit vector is not read.
            if (proxy.UsedVocabularySize == 1)
            {
                proxy.CurrentCounts[0] = projection.Length; // pretend we iterated
                return;
            }

            CompressedBitArray cArr;
            var ccCol = proxy.ReferencedField.Column as CompressedColumn;
            // The early returns above come first, so an empty or single-entry vocabulary never
            // needs a compressed column. Any other column type throws here.
            if (ccCol == null) throw new Exception("Error: Unsupported Column.");
            cArr = ccCol.Vector;

            switch (proxy)
            {
                // exact vocabulary that contains 'nothing'
                case ExactFieldProxy { HasNothing: true }:
                    // The case order matters: the plain ExactFieldProxy pattern below would also
                    // match HasNothing true. Exact proxies differ only in whether the vocabulary
                    // holds a 'nothing' entry, which decides the mapper.
                    FacetUtilsPerf.CountOccurrencesWithProjection(projection, proxy.CurrentCounts, cArr.ToBitVectorData(), default(FacetUtilsPerf.NoopMapper), token);
                    break;
                // exact vocabulary without 'nothing'
                case ExactFieldProxy _:
                    FacetUtilsPerf.CountOccurrencesWithProjection(projection, proxy.CurrentCounts, cArr.ToBitVectorData(), default(FacetUtilsPerf.OffsetNothingMapper), token);
                    break;

                // Case where we have a non-exact vector.
                // In this case, we only update indices that can actually be mapped. 
                // Indices that are not mapped because of illegal vocabulary indices do not get counted
                case NonExactFieldProxy ncProxy:
                    // The mapping vector comes from the proxy and is handed to the counting loop
                    // through the mapper struct.
                    var mapper = new FacetUtilsPerf.NonExactMapper() { Mappings = ncProxy.IndexMappingVector };
                    FacetUtilsPerf.CountOccurrencesWithProjection(projection, proxy.CurrentCounts, cArr.ToBitVectorData(), mapper, token);
                    break;
            }
        }

        /// <summary>
        /// Given a size (of the vocabulary) create an index array with the range [0, ..., size-1];
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static int[] CreateVocabIndexArray(this IFacetFieldProxy field)
        {
            return IndexArray(field.UsedVocabularySize);
        }

        /// <summary>
        /// Stable partitioning by a predicate
        /// </summary>
        /// <typeparam name="TPredicate"></typeparam>
        /// <param name="viewVector"></param>
        /// <param name="predicate"></param>
        public static void PartitionStableByPredicate<TPredicate>(
            Span<int> viewVector, TPredicate predicate)
            where TPredicate : struct, IPartitionPredicate
        {
            // Stable partition: values that pass keep their relative order at the front, and the
            // rest follow in their original order. For example, with an "is even" predicate,
            // 3,1,4,2 becomes 4,2,3,1. The struct constraint lets each predicate type get its own
            // compiled copy.
            int write = 0;
            var list = new List<int>();
            foreach (int value in viewVector)
            {
                if (predicate.Invoke(value))
                {
                    viewVector[write++] = value;
                }
                else
                {
                    list.Add(value);
                }
            }

            foreach (int i in list)
            {
                viewVector[write++] = i;
            }
        }

        /// <summary>
        /// A struct that wraps a bitselection and produces partitioning vectors
        /// </summary>
        public struct BitSetPredicate : IPartitionPredicate
        {
            public BitSet Selection;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Invoke(int idx) => Selection.Get(idx);
        }

        /// <summary>
        /// A struct that wraps occurrence counts and produces partitioning vectors
        /// </summary>
        public struct CountPredicate : IPartitionPredicate
        {
            public int[] Counts;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Invoke(int idx) => Counts[idx] > 0;
        }

        /// <summary>
        /// A predicate used for partitioning view vectors
        /// </summary>
        public interface IPartitionPredicate
        {
            bool Invoke(int value);
        }

        /// <summary>
        /// Partitions the view vector so that the result shows non-empty counts first
        /// </summary>
        /// <param name="viewVector"></param>
        /// <param name="counts"></param>
        public static void PartitionStableByCounts(Span<int> viewVector, Span<int> counts)
        {
            var write = 0;
            var list = new List<int>();
            foreach (int value in viewVector)
            {
                // Every value in the view must be a valid index into counts. Values with a
                // positive count move to the front, and the order within each group is kept.
                if (counts[value] > 0)
                {
                    viewVector[write++] = value;
                }
                else
                {
                    list.Add(value);
                }
            }

            foreach (int i in list)
            {
                viewVector[write++] = i;
            }
        }

        /// <summary>
        /// Collect selected cells using the existing selection
        /// </summary>
        /// <param name="fld"></param>
        /// <param name="selection"></param>
        /// <param name="viewSpan"></param>
        /// <returns></returns>
        public static Cell[] CollectSelectedCellsUsingSelection(IFacetFieldProxy fld, BitSet selection, Span<int> viewSpan = default)
        {
            // With no selected bits the result is empty, and neither the view nor the vocabulary
            // is read.
            int popcount = selection.Popcount();
            if (popcount == 0) return Array.Empty<Cell>();
            int write, i;

            // A default span takes the second branch, which walks every bit in index order.
            // Otherwise cells come out in view order, and only indices that appear in the view are
            // collected.
            if (viewSpan != null)
            {
                List<Cell> result = new(popcount);
                for (i = 0; i < viewSpan.Length; ++i)
                {
                    var idx = viewSpan[i];
                    if (selection.Get(idx))
                    {
                        var cell = fld.UsedVocabCellByIdx(idx);
                        result.Add(cell);
                    }
                }

                return result.ToArray();
            }
            else
            {

                write = 0;
                // The array is sized by popcount, and exactly popcount bits are set, so every slot
                // gets filled.
                var result = new Cell[popcount];
                for (i = 0; i < selection.BitCount; ++i)
                {
                    if (selection.Get(i))
                    {
                        result[write] = fld.UsedVocabCellByIdx(i);
                        write++;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// A variation of 'ChangeVocabulartSelection' that is scoped to the part of the vocabulary that selected.
        /// 
        /// </summary>
        /// <param name="field"></param>
        /// <param name="selection"></param>
        /// <param name="viewScope"></param>
        /// <param name="scopeIncludesAllItems"></param>
        /// <param name="curCounts"></param>
        /// <param name="op"></param>
        public static void ChangeVocabularySelection(IFacetFieldProxy field, BitSet selection, Span<int> viewScope, bool scopeIncludesAllItems, Span<int> curCounts, SelectOperation op)
        {
            int i;

            switch (op)
            {
                case SelectOperation.Reset _:
                    selection.SetAll(false);
                    return;

                case SelectOperation.All _:
                    // When the scope covers every item, the whole set is changed at once.
                    // Otherwise only indices present in viewScope are touched.
                    if (scopeIncludesAllItems)
                    {
                        selection.SetAll(true);
                    }
                    else
                    {
                        foreach (var vv in viewScope) selection.Set(vv, true);
                    }

                    return;

                case SelectOperation.None _:
                    if (scopeIncludesAllItems)
                    {
                        selection.SetAll(false);
                    }
                    else
                    {
                        foreach (var vv in viewScope) selection.Set(vv, false);
                    }

                    return;

                case SelectOperation.Excluded _:
                    // Excluded and Possible rewrite only the bits in scope. Excluded selects
                    // values whose current count is zero, and Possible selects values whose count
                    // is positive.
                    foreach (var vv in viewScope) selection.Set(vv, curCounts[vv] == 0);
                    return;

                case SelectOperation.Possible _:
                    foreach (var vv in viewScope) selection.Set(vv, curCounts[vv] > 0);
                    return;

                case SelectOperation.SingleRow sig:
                    {
                        var selectRow = sig.Selected;
                        var visRow = sig.Row;
                        // here we select  the values that are selected in the table. We take all row.

                        if (visRow < 0 || visRow >= viewScope.Length) return;
                        // A visible row outside the view is ignored, and the selection is left
                        // unchanged.
                        var vix = viewScope[visRow];
                        selection.Set(vix, selectRow);

                        return;
                    }

                case SelectOperation.ByVocabIndex byVocab:
                    {
                        var selectRow = byVocab.Selected;
                        var vocabIndex = byVocab.VocabIndex;

                        // An index beyond the used vocabulary is ignored in both branches.
                        if (!byVocab.InitIfNotSelected)
                        {
                            if (vocabIndex >= field.UsedVocabularySize) return;
                        }
                        else
                        {
                            if (vocabIndex >= field.UsedVocabularySize) return;

                            var isPresent = selection.Get(vocabIndex);
                            // In init mode, selecting clears everything first, so only this value
                            // ends up selected. Deselecting a value that is not yet selected first
                            // selects everything, so the result is everything except that value.
                            // For example, with four values and none selected, deselecting index 2
                            // gives 1,1,0,1.
                            if (selectRow) selection.SetAll(false);
                            else if (!isPresent) selection.SetAll(true);
                        }

                        // here we select  the values that are selected in the table. We take all row.

                        selection.Set(vocabIndex, selectRow);
                        return;
                    }

                case SelectOperation.ManyRows manyRows:
                    foreach (var visRow in manyRows.RowNumbers)
                    {
                        // An out-of-range row stops the loop. Rows set before it stay selected,
                        // and later rows are not applied.
                        if (visRow < 0 || visRow >= viewScope.Length) return;
                        var vix = viewScope[visRow];
                        selection.Set(vix, true);
                    }

                    return;

                case SelectOperation.PossibleAbove pAbove:
                    {
                        var vRow = pAbove.Row;
                        if (vRow < 0 || vRow >= viewScope.Length) return;

                        // This covers visible rows 0 through vRow inclusive. For example, vRow 2
                        // rewrites the bits of the first three visible values.
                        for (i = 0; i <= vRow; ++i)
                        {
                            var idx = viewScope[i];
                            selection.Set(idx, curCounts[idx] > 0);
                        }

                        return;
                    }

                case SelectOperation.PossibleBelow pBelow:
                    {
                        var vRow = pBelow.Row;

                        if (vRow < 0 || vRow >= viewScope.Length) return;

                        // This covers visible rows from vRow through the last one inclusive.
                        for (i = vRow; i < viewScope.Length; ++i)
                        {
                            var idx = viewScope[i];
                            selection.Set(idx, curCounts[idx] > 0);
                        }

                        return;
                    }


                case SelectOperation.ProfileSelection msel:
                    bool setTrueForSelection = !msel.Inverted;
                    // The reset must come before the fill, because the occurrence callback reads
                    // the selection itself. This case ignores viewScope and works over the whole
                    // used vocabulary.
                    selection.SetAll(!setTrueForSelection);

                    FieldFiltering.FillSelectionVector(field.ReferencedField, selection, msel.Kind, setTrueForSelection, field.UsedVocabularySize,
                        (x) => field.UsedVocabCellByIdx(x),
                        (x) => selection.Get(x) ? 1 : 0);                       // occurrences are not considered for profiled facets
                    return;

                // Operations not handled above leave the selection unchanged.
                default:
                    return;
            }
        }


    }
}
