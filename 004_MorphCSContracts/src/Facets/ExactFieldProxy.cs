/*
 * Builds per-value row counts for a field whose vocabulary is exact, and turns vocabulary
 * selections back into row bitsets. The constructor reads the column's vocabulary and decides
 * whether the leading vocabulary cell belongs to the used vocabulary; it does only when the column
 * has Nothing. It then fills a pooled int array that holds total counts followed by current
 * counts. The mapper structs passed to FacetUtilsPerf carry that offset choice into counting and
 * bitset calculation, and the comparers and index lookups apply the same shift by one. ReleaseData
 * hands the pooled array to a caller-owned list and empties the proxy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Morph.DataServices.Aux;
using static Morph.DataServices.Aux.FacetUtilsPerf;
using Morph.DataServices.Profiling;
using Morph.FSContracts;
using Morph.FSContracts.Profiling;

namespace Morph.CSContracts.Facets
{
	public sealed class ExactFieldProxy : IFacetFieldProxy, IFacetVocabularyProxy
	{
		internal ExactFieldProxy(Field field, IFacetMemoryCache memoryCache)
		{
			var cc = field.Column as CompressedColumn;
			// Only a CompressedColumn can be rejected here; other column types pass this check
			// and, unless a single value is used, reach the not-implemented exception further
			// down.
			if (cc != null && !cc.IsVocabularyExact)
			{
				throw new System.ArgumentException("The Field is not exact and can't be used to construct the Profiler");
			}
			mField = field;
			var len = field.Length;
			mUsedFullVocab = field.Column.GetVocabulary();
			mHasNoting = field.Column.HasNothing;
			// Without Nothing the first vocabulary cell is left out of the used vocabulary, so 4
			// cells give a used size of 3; with Nothing all 4 are used.
			mUsedVocabularySize = mHasNoting ? mUsedFullVocab.Length : mUsedFullVocab.Length - 1;
			// An empty field keeps zero-length count segments and takes no array from the cache,
			// so ReleaseData later finds nothing to return.
			if (len == 0)
			{
				mUsedVocabularySize = 0;
				mTotalCounts = new System.ArraySegment<int>();
				mCurrentCounts = new System.ArraySegment<int>();
				return;
			}
			bool currentClearNeeded;
			// One pooled array holds both halves: for used size 3 it has 6 ints, with totals in
			// slots 0-2 and current counts in slots 3-5.
			mIntArray = memoryCache.GetOrAllocIntArray(mUsedVocabularySize * 2, out currentClearNeeded);
			mTotalCounts = new System.ArraySegment<int>(mIntArray, 0, mUsedVocabularySize);
			mCurrentCounts = new System.ArraySegment<int>(mIntArray, mUsedVocabularySize, mUsedVocabularySize);
			if (currentClearNeeded)
			{
				var arrSpan = mIntArray.AsSpan(0, mUsedVocabularySize * 2);
				arrSpan.Clear();
			}
			// With a single used value every row has it, so its total is the column length and no
			// bit vector is kept; GetUsedVocabIndexByFieldRow then returns 0 for every row.
			if (mUsedVocabularySize == 1)
			{
				mTotalCounts.AsSpan()[0] = field.Column.Length;
				mBitVector = null;
				mNonEmpty = field.Column.Length == 1;
			}
			else
			{
				var cc2 = field.Column as CompressedColumn;
				if (cc2 != null)
				{
					mBitVector = cc2.Vector;
					// NoopMapper is used when Nothing is part of the used vocabulary, and
					// OffsetNothingMapper when the first cell is skipped, matching the size chosen
					// above.
					if (mHasNoting)
					{
						mNonEmpty = FacetUtilsPerf.CountOccurrences<NoopMapper>(mTotalCounts.AsSpan(), FacetUtils.ToBitVectorData(mBitVector));
					}
					else
					{
						mNonEmpty = FacetUtilsPerf.CountOccurrences<OffsetNothingMapper>(mTotalCounts.AsSpan(), FacetUtils.ToBitVectorData(mBitVector));
					}
				}
				else
				{
					throw new System.Exception("FacetProfiler not implemented for this column type.");
				}
			}
			var src = mTotalCounts.AsSpan();
			src.CopyTo(mCurrentCounts.AsSpan());
		}

		private Field mField;
		private CompressedBitArray mBitVector;
		private bool mHasNoting;
		private Cell[] mUsedFullVocab;
		private int mUsedVocabularySize;
		private int[] mIntArray;
		private System.ArraySegment<int> mTotalCounts;
		private System.ArraySegment<int> mCurrentCounts;
		private bool mNonEmpty;

		public int UsedVocabularySize => mUsedVocabularySize;
		public System.Span<int> TotalCounts => mTotalCounts.AsSpan();
		public System.Span<int> CurrentCounts => mCurrentCounts.AsSpan();
		public Field ReferencedField => mField;
		public CompressedBitArray ColumnBitVector => mBitVector;
		public Cell[] FullVocabulary => mUsedFullVocab;
		public bool IsUnique => mNonEmpty;
		public bool HasNothing => mHasNoting;
		public int[] IndexMappingVector => null;
		/// <summary>
		/// A new comparer is built on each access; both compare used-vocabulary indexes by the
		/// cells they stand for.
		/// </summary>
		public CancellableComparer AscUsedVocabularyComparer => HasNothing ? new ExactWithNotingComparer(mUsedFullVocab) : new ExactNoNothingComparer(mUsedFullVocab);

		public sealed class ExactWithNotingComparer : CancellableComparer
		{
			private Cell[] mUsedFullVocab;
			internal ExactWithNotingComparer(Cell[] usedFullVocab) => mUsedFullVocab = usedFullVocab;

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public override int CompareImpl(int x, int y) => mUsedFullVocab[x].CompareTo(mUsedFullVocab[y]);
		}

		public sealed class ExactNoNothingComparer : CancellableComparer
		{
			private Cell[] mUsedFullVocab;
			internal ExactNoNothingComparer(Cell[] usedFullVocab) => mUsedFullVocab = usedFullVocab;

			/// <summary>
			/// Adds 1 because used index 0 is full-vocabulary cell 1 when there is no Nothing.
			/// </summary>
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public override int CompareImpl(int x, int y) => mUsedFullVocab[x + 1].CompareTo(mUsedFullVocab[y + 1]);
		}

		public System.Span<Cell> UsedVocabulary => HasNothing ? mUsedFullVocab.AsSpan() : mUsedFullVocab.AsSpan(1);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Cell UsedVocabCellByIdx(int idx) => HasNothing ? mUsedFullVocab[idx] : mUsedFullVocab[idx + 1];

		public void CalculateRowBitset(Morph.DataServices.Aux.BitSet usedVocabSelection, Morph.DataServices.Aux.BitSet outRowBitset)
		{
			// When BitCount is 1 the outcome for every row is taken from bit 0 alone, without
			// reading the column's bit vector.
			if (usedVocabSelection.BitCount == 1)
			{
				outRowBitset.SetAll(usedVocabSelection[0]);
				return;
			}
			if (HasNothing)
			{
				FacetUtilsPerf.CalcRowBitset(FacetUtils.ToBitVectorData(mBitVector), usedVocabSelection, outRowBitset, new NoopMapper());
			}
			else
			{
				FacetUtilsPerf.CalcRowBitset(FacetUtils.ToBitVectorData(mBitVector), usedVocabSelection, outRowBitset, new OffsetNothingMapper());
			}
		}

		public void CalculateRowBitset<Selector>(Morph.DataServices.Aux.BitSet outRowBitset, Selector selector) where Selector : struct, IVocabSelectionProxy
		{
			if (selector.Length == 1)
			{
				outRowBitset.SetAll(selector.IsEnabled(0));
			}
			else
			{
				if (HasNothing)
				{
					FacetUtilsPerf.CalcRowBitset(FacetUtils.ToBitVectorData(mBitVector), outRowBitset, new NoopMapper(), selector);
				}
				else
				{
					FacetUtilsPerf.CalcRowBitset(FacetUtils.ToBitVectorData(mBitVector), outRowBitset, new OffsetNothingMapper(), selector);
				}
			}
		}

		public int GetUsedVocabIndexByFieldRow(int origRow)
		{
			// No bit vector means a single used value or released data, and index 0 is returned.
			if (mBitVector == null)
			{
				return 0;
			}
			var tfIdx = CompressedBitArray.item(origRow, mBitVector);
			// Stored value v maps to used index v - 1 when the first cell is not used, so 2 gives
			// 1.
			if (!mHasNoting)
			{
				return tfIdx - 1;
			}
			return tfIdx;
		}

		public void ReleaseData(List<int[]> arrayCache)
		{
			// A second call, or a call on an empty field, does nothing because the array reference
			// is cleared below and the caller's list keeps the array.
			if (mIntArray == null)
			{
				return;
			}
			arrayCache.Add(mIntArray);
			mIntArray = null;
			mUsedFullVocab = System.Array.Empty<Cell>();
			mTotalCounts = new System.ArraySegment<int>();
			mCurrentCounts = new System.ArraySegment<int>();
			mBitVector = null;
			mUsedVocabularySize = 0;
		}
	}
}
