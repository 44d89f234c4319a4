/*
 * Builds facet counts for one compressed column. Each row's vocabulary index is counted, and only
 * the vocabulary entries that occur are kept as a dense "used" index space, with maps in both
 * directions. Total and current counts for the used entries share one int array taken from the
 * memory cache: the first half holds totals, the second half holds current counts. Row lookups go
 * through the column's bit vector and vocabToUsed. Selections over used entries are turned into
 * row bitsets. ReleaseData hands the shared array to a caller list and empties every map.
 */
using Morph.DataServices.Aux;
using Morph.DataServices.Profiling;
using Morph.FSContracts;
using static Morph.CSContracts.Facets.FacetLiterals;
using Morph.FSContracts.Profiling;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FacetUtilsPerf = Morph.DataServices.Aux.FacetUtilsPerf;

namespace Morph.CSContracts.Facets
{
    public sealed class NonExactFieldProxy : IFacetFieldProxy, IFacetVocabularyProxy
    {
        private Field fld;
        private CompressedBitArray vector;
        private bool colHasNothing;
        private Cell[] vocab;
        /// <summary>
        /// Only the first 2 × usedCount slots are meaningful; the array from the cache may be
        /// longer.
        /// </summary>
        private int[] rawAllArray; //0th = total, 1st = current
        private ArraySegment<int> total;
        private ArraySegment<int> currenta;
        /// <summary>
        /// usedVocabIdx maps a used index to its vocabulary index; vocabToUsed maps back, leaving 0
        /// for vocabulary entries that never occur.
        /// </summary>
        private int[] usedVocabIdx;
        private int[] vocabToUsed;
        private bool isUnique;

        internal NonExactFieldProxy(Field fld, IFacetMemoryCache cache)
        {
            this.fld = fld;
            vocab = fld.Column.GetVocabulary();
            colHasNothing = fld.Column.HasNothing;
            // For an empty column rawAllArray and vector stay null, so ReleaseData returns early
            // and row lookups return 0.
            if (fld.Length == 0) { //handle zero length column:
                usedVocabIdx = Array.Empty<int>();
                vocabToUsed = Array.Empty<int>();
                total = default;
                currenta = default;
            } else {
                // Only compressed columns are supported; any other column type throws.
                if (fld.Column is CompressedColumn cc) {
                    int[] totalCounts = new int[vocab.Length];
                    // Fills totalCounts with the number of rows per vocabulary index and also
                    // reports how many indices occur and whether every value is distinct.
                    var res = FacetUtilsPerf.CountOccurrencesWithUsedCount(totalCounts, cc.Vector.ToBitVectorData());
                    isUnique = res.isAllValuesAreUnique;
                    int usedCount = res.usedCount;
                    
                    vocabToUsed = new int[vocab.Length];
                    usedVocabIdx = new int[usedCount];
                    int usedIdx = 0;
                    // Example: totalCounts [3, 0, 2] gives usedVocabIdx [0, 2] and vocabToUsed [0,
                    // 0, 1], so vocabulary entry 2 becomes used index 1.
                    for (int i = 0; i < totalCounts.Length; i++) {
                        if (totalCounts[i] > 0) {
                            usedVocabIdx[usedIdx] = i;
                            vocabToUsed[i] = usedIdx;
                            usedIdx++;
                        }
                    }
                    int usedCount2 = usedVocabIdx.Length;
                    // mustInit tells whether the cached array needs clearing before use. Both
                    // segments view the same array, so totals and current counts are stored side
                    // by side.
                    rawAllArray = cache.GetOrAllocIntArray(usedCount2 * 2, out var mustInit);
                    total = new ArraySegment<int>(rawAllArray, 0, usedCount2);
                    currenta = new ArraySegment<int>(rawAllArray, usedCount2, usedCount2);
                    if (mustInit) rawAllArray.AsSpan(0, usedCount2 * 2).Clear();
                    var ts = total.AsSpan();
                    for (int i = 0; i < usedCount2; i++) {
                        int usedVocIdx = usedVocabIdx[i];
                        ts[i] = totalCounts[usedVocIdx];
                    }
                    totalCounts = null;
                    vector = cc.Vector;
                    // Current counts start equal to totals, matching an unfiltered column.
                    total.AsSpan().CopyTo(currenta.AsSpan());
                } else {
                    throw new Exception(__("DDB416C34461B"));
                }
            }
        }

        public bool HasNothing => colHasNothing;
        public int[] IndexMappingVector => vocabToUsed;
        public Span<int> TotalCounts => total;
        public Span<int> CurrentCounts => currenta;
        public bool IsUnique => isUnique;

        /// <summary>
        /// Orders used indices by the vocabulary cells they stand for, not by index value.
        /// </summary>
        public CancellableComparer AscUsedVocabularyComparer => new NonExactFieldComparer(vocab, usedVocabIdx);

        public sealed class NonExactFieldComparer : CancellableComparer
        {
            private Cell[] vocab;
            private int[] usedVocbIdx;

            internal NonExactFieldComparer(Cell[] vocab, int[] usedVocbIdx)
            {
                this.vocab = vocab;
                this.usedVocbIdx = usedVocbIdx;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override int CompareImpl(int x, int y)
            {
                // x and y are used indices and are translated to vocabulary cells before
                // comparing.
                return vocab[usedVocbIdx[x]].CompareTo(vocab[usedVocbIdx[y]]);
            }
        }

        public int GetUsedVocabIndexByFieldRow(int origRow)
        {
            // Returns 0 after ReleaseData or for an empty column, since the vector is then null.
            if (vector == null) return 0;
            var vocIdx = vector[origRow];
            return vocabToUsed[vocIdx];
        }

        public Field ReferencedField => fld;

        public CompressedBitArray ColumnBitVector => vector;

        public Cell[] FullVocabulary => vocab;

        public Cell UsedVocabCellByIdx(int idx)
        {
            int vocIdx = usedVocabIdx[idx];
            return vocab[vocIdx];
        }

        public void CalculateRowBitset(BitSet usedVocabSelection, BitSet outRowBitset)
        {
            // Shortcut when the selection has a single entry: every row then maps to used index 0,
            // so all rows take that one bit without scanning the vector.
            if (usedVocabSelection.BitCount == 1) {
                outRowBitset.SetAll(usedVocabSelection[0]);
                return;
            }
            FacetUtilsPerf.CalcRowBitset(vector.ToBitVectorData(), usedVocabSelection, outRowBitset,
                                                new FacetUtilsPerf.NonExactMapper(vocabToUsed));
        }

        public void CalculateRowBitset<Selector>(BitSet outRowBitset, Selector selector) where  Selector : struct, FacetUtilsPerf.IVocabSelectionProxy {
            // Same single-entry shortcut as above, driven by the selector's length.
            if (selector.Length == 1) {
                outRowBitset.SetAll(selector.IsEnabled(0));
                return;
            }
            FacetUtilsPerf.CalcRowBitset(vector.ToBitVectorData(), outRowBitset,
                                                new FacetUtilsPerf.NonExactMapper(vocabToUsed), selector);
        }

        public void ReleaseData(List<int[]> arrayCache)
        {
            // Does nothing when no array was taken from the cache. Otherwise the array now belongs
            // to arrayCache, and this proxy is left with empty maps, empty counts and a null
            // vector.
            var obj = rawAllArray;
            if (obj == null) return;
            arrayCache.Add(obj);
            vocab = System.Array.Empty<Cell>();
            usedVocabIdx = System.Array.Empty<int>();
            vocabToUsed = System.Array.Empty<int>();
            total = default;
            currenta = default;
            vector = null;
            rawAllArray = null;
        }

        public int UsedVocabularySize => usedVocabIdx.Length;
    }
}
