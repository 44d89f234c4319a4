using Morph.DataServices;
using Morph.FSContracts;
using System.Threading;

namespace Morph.CSContracts.Facets
{
    /// <summary>
    /// The basic (values) facet as a view of the built facet model (FacetViewBase over a BasicFacetCore): the
    /// distinct values of one field, of which the selected ones are kept. BasicFacetView.cs is the list view of
    /// another version (over VocabularyFacetView).
    /// </summary>
    public class BasicFacetView : FacetViewBase
    {
        private BasicFacetCore facet;

        private BasicFacetView(DatasetFacetService owner, BasicFacetCore core)
        {
            _owner = owner;
            facet = core;
            _usedFieldNames = new[] { core.ReferencedField.Name };
        }

        internal static BasicFacetView Create(DatasetFacetService owner, BasicFacetCore core)
        {
            return new BasicFacetView(owner, core);
        }

        internal override IFacetBackingField internalBackingField()
        {
            return facet;
        }

        public override bool AffectsFilteredDataset => facet.AffectsFilteredDataset;

        public override bool IsInvalid => facet == null || facet.IsInvalid;

        public bool HasChanges => facet.Changed;

        public bool HasSelection => facet.HasSelection;

        /// <summary>
        /// Selects or unselects the value of one entry of the field's used vocabulary.
        /// </summary>
        public void Select(int usedVocabIndex, bool value)
        {
            facet.Select(usedVocabIndex, value);
        }

        public Cell[] GetAllSelectedCells()
        {
            return facet?.AllSelectedCells();
        }

        public Cell[] GetAppliedSelectedCells()
        {
            return facet?.AppliedSelectedCells();
        }

        internal override void Restore(Dataset original, FacetFieldProxies backingFieldRegistry,
                                       DefaultMemoryCache cache,
                                       CancellationToken cancel = default(CancellationToken))
        {
            var prx = backingFieldRegistry.getFieldProxy(original, _usedFieldNames[0]);
            facet = BasicFacetCore.Invalid;
            if (prx == null) return;
            var state = latestState as BasicFilterSavedState;
            facet = BasicFacetCore.Create(prx, state?.State, cache, state?.SortOrder ?? default, state?.SortColumn ?? default, cancel);
        }

        public override void Dispose()
        {
            facet = null;
        }

        protected override void ResetImpl()
        {
            facet.Reset();
        }

        public override void Revert()
        {
            facet.Revert();
        }
    }
}
