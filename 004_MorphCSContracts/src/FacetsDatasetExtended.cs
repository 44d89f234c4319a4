namespace Morph.CSContracts
{
    using Morph.CSContracts.Facets;
    using Morph.CSContracts.Util;
    using Morph.DataServices.Aux;
    using Morph.FSContracts;

    /// <summary>
    /// Extended facets features, experimental.
    /// </summary>
    internal sealed class FacetsDatasetExtended
    {
        /// <summary>
        /// The immutable underlying source.
        /// </summary>
        Dataset immSrc;

        /// <summary>
        /// The bit vector of 'records' which pass the filter.
        /// </summary>
        BitSet exposure;

        /// <summary>
        /// The row indexes in the sorting sequence.
        /// </summary>
        int[] rowOrderIdxs;

        /// <summary>
        /// Order description for this particular sort column.
        /// </summary>
        OrderStateCollection sortColumnOrders;

        /// <summary>
        /// Ctor.
        /// </summary>
        internal FacetsDatasetExtended(Dataset immSrc)
        {
            // Only the source is set here; exposure, row order and sort orders stay null until
            // something assigns them.
            this.immSrc = immSrc;
        }

        #region OrderStateCollection class

        /// <summary>
        /// Sort state of one sort column, splitting records that are in the exposure from records
        /// that are not.
        /// </summary>
        internal sealed class OrderStateCollection
        {
            /// <summary>
            /// Sort of record not in exposure.
            /// </summary>
            internal int[] outerSortPosition;

            /// <summary>
            /// First position in a sequence of all 'records' with this filtered sort-column value.
            /// </summary>
            internal int innerSortFirstPosition;

            /// <summary>
            /// Sort of this filtered sort-column value, and, respectively, of its corresponding filter 'records'.
            /// </summary>
            /// <remarks>
            /// Avoid using this for a sort of 'records' which pass the filter.
            /// </remarks>
            internal SortOrderWithNone sortOrder;
        }
        #endregion
    }
}
