/*
 * Declares the operations that every mixed item facet must supply (filter, sort, refresh, reset
 * and removal) and builds a text facet over one field. The public text facet constructor builds a
 * sort index and a record order from the field, then sorts that index ascending by value. The
 * name-only constructor gives a facet over an empty constant column with an empty sort index and
 * no record order.
 */
namespace Morph.CSContracts.Facets
{
    using System;
    using System.Threading;
    using Morph.DataServices.Aux;
    using Morph.FSContracts;

    /// <summary>
    /// Base of the mixed item facets.
    /// </summary>
    internal abstract class FacetMixedBase
    {
        protected ulong changeStamp;

        internal abstract bool IsFiltered();

        internal abstract void ClearFilter();

        internal abstract void ClearSort();

        public abstract bool IsEmpty();

        internal abstract BitSet GetFilter(bool excludeOwn);

        internal abstract void Refresh();

        internal abstract void Reset();

        /// <summary>
        /// The two Remove overloads differ by parameters: this one returns a saved state, while the
        /// other takes vacated column indexes and a cancellation token and returns nothing.
        /// </summary>
        internal abstract FacetSavedStateBase Remove(bool dummyMethodSoThatICanFindBaseClass);

        internal abstract void Remove(Span<int> vacatedColIdxs, CancellationToken cancellationToken);

        private IFacetMemoryCache memoryCache = NoMemoryCache.Instance;
    }

    /// <summary>
    /// Base of the mixed item facets bound to a single field.
    /// </summary>
    internal abstract class FacetMixedFieldBase : FacetMixedBase
    {
        protected Field field;

        protected FacetSortIndex sortIndex;
    }

    /// <summary>
    /// The mixed item text facet.
    /// </summary>
    internal sealed partial class FacetMixedText : FacetMixedFieldBase
    {
        private int[] recordOrder;

        public FacetMixedText(Field field)
        {
            this.field = field;
            var (index, order) = BuildSortIndex(this.field, CancellationToken.None);
            this.sortIndex = index;
            this.recordOrder = order;
            this.sortIndex.Sort(SortOrderWithNone.Ascending, FilterSortColumn.Value, default);
        }

        internal FacetMixedText(string name)
        {
            this.field = new Field(name, ConstantColumn.empty);
            this.sortIndex = FacetSortIndex.Empty;
        }
    }
}
