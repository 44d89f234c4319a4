/*
 * Gives facet code one field's vocabulary: the full cell vocabulary, an index mapping vector,
 * total and current counts, and a column bit vector. CalculateRowBitset turns a vocabulary
 * selection into a row bitset.
 */
using Morph.DataServices.Aux;
using Morph.DataServices.Profiling;
using Morph.FSContracts;
using Morph.FSContracts.Profiling;

namespace Morph.CSContracts.Facets
{
    public interface IFacetFieldProxy : IFacetVocabularyProxy
    {
        bool IsUnique { get; }

        bool HasNothing { get; }

        CompressedBitArray ColumnBitVector { get; }

        Cell[] FullVocabulary { get; }

        int[] IndexMappingVector { get; }

        Span<int> TotalCounts { get; }

        Span<int> CurrentCounts { get; }

        void CalculateRowBitset(
            BitSet usedVocabSelection,
            BitSet outRowBitset);

        /// <summary>
        /// The struct constraint lets the runtime specialize the call per selector type, without
        /// boxing.
        /// </summary>
        void CalculateRowBitset<Selector>(
            BitSet outRowBitset,
            Selector selector)
            where Selector : struct, FacetUtilsPerf.IVocabSelectionProxy;

        int GetUsedVocabIndexByFieldRow(int origRow);

        CancellableComparer AscUsedVocabularyComparer { get; }

        void ReleaseData(List<int[]> arrayCache);
    }
}
