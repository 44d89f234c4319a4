/*
 * Placeholder proxy for a field that has no data, backed by a constant empty column. It reports no
 * vocabulary and no counts, leaves row bitsets untouched and maps rows to themselves. It serves as
 * its own comparer, ordering indices numerically. MissingField is one shared instance for missing
 * categorical fields.
 */
using Morph.DataServices.Aux;
using Morph.DataServices.Profiling;
using Morph.FSContracts;
using static Morph.CSContracts.Facets.FacetLiterals;
using Morph.FSContracts.Profiling;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Morph.CSContracts.Facets
{
    public sealed class NullFieldProxy : CancellableComparer, IFacetFieldProxy, IFacetVocabularyProxy
    {
        private Field fld;

        public NullFieldProxy(string name = "empty")
        {
            // Every instance wraps the same constant empty column; only the field name differs.
            fld = new Field(name, ConstantColumn.empty);
        }

        public static NullFieldProxy MissingField = new NullFieldProxy(__("categorical_missing"));

        public CompressedBitArray ColumnBitVector => null;

        public Cell[] FullVocabulary => System.Array.Empty<Cell>();

        public bool IsUnique => true;

        public bool HasNothing => false;

        public int[] IndexMappingVector => System.Array.Empty<int>();

        public System.Span<int> TotalCounts => System.Array.Empty<int>();

        public System.Span<int> CurrentCounts => System.Array.Empty<int>();

        public CancellableComparer AscUsedVocabularyComparer => this;

        public Field ReferencedField => fld;

        public int UsedVocabularySize => 0;

        /// <summary>
        /// Leaves outRowBitset exactly as the caller passed it.
        /// </summary>
        public void CalculateRowBitset(BitSet usedVocabSelection, BitSet outRowBitset)
        {
        }

        public void CalculateRowBitset<Selector>(BitSet outRowBitset, Selector selector) where Selector : struct, FacetUtilsPerf.IVocabSelectionProxy
        {
        }

        public override int CompareImpl(int x, int y)
        {
            // There are no cells to compare, so indices are ordered by their numeric value.
            return x.CompareTo(y);
        }

        public int GetUsedVocabIndexByFieldRow(int origRow)
        {
            // Identity mapping: the row number is returned unchanged.
            return origRow;
        }

        public Cell UsedVocabCellByIdx(int idx)
        {
            return Cell.Nothing;
        }

        public void ReleaseData(List<int[]> arrayCache)
        {
            //nothing to free
        }
    }
}
