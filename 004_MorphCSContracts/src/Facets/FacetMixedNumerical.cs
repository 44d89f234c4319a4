namespace Morph.CSContracts.Facets
{
    using Morph.CSContracts.Parameters;
    using Morph.DataServices.Aux;
    using Morph.FSContracts;
    using System.Collections.Generic;
    using Morph.CSContracts.Util;
    using System.Linq;

    /// <summary>
    /// The mixed item numerical facet.
    /// </summary>
    /// <remarks>
    /// As numericals can be converted into and from any number of strings, the facet will always represent numericals in decimal way.
    /// </remarks>
    internal sealed partial class FacetMixedNumerical : FacetMixedBase
    {
        protected IFacetFieldProxy proxy;

        protected BitSet exposure;

        private MaskCollection maskCollection = new MaskCollection();

        private FacetMixedNumerical()
        {
        }

        public FacetMixedNumerical(IFacetFieldProxy proxy)
        {
            this.proxy = proxy;
            // Starts with a single threshold of zero, lower bound inclusive and upper bound
            // exclusive, so a value of 0 falls at or above the threshold.
            this.maskCollection.Initialize(this.proxy, ThresholdsMode.LowerInclusiveUpperExclusive, new List<decimal> { decimal.Zero });
        }

        /// <summary>
        /// Shared instance bound to the missing-field proxy, for use where no real field exists.
        /// </summary>
        public static FacetMixedNumerical Missing = new FacetMixedNumerical(NullFieldProxy.MissingField);

        internal sealed partial class MaskCollection
        {
            /// <summary>
            /// Thresholds, counts, sorted indexes and positions describe one mask state and are
            /// meant to be read together.
            /// </summary>
            public ThresholdsMode Mode;
            public byte[] Masks;
            public BitSet Filter;
            public BitSet PreviousFilter;
            public Cell[] Labels;
            public decimal[] Thresholds;
            public int[] Counts;
            public int[] SortedIdxs;
            public int[] Positions;
            public SortOrderWithNone SortOrder;
            public FilterSortColumn SortColumn;
        }
    }
}
