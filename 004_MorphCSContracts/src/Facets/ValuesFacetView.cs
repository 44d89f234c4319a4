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
    public class BasicFacetView : VocabularyFacetView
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

        public override bool HasChanges => facet.Changed;

        public bool HasSelection => facet.HasSelection;

        /// <summary>
        /// Selects or unselects the value of one entry of the field's used vocabulary.
        /// </summary>
        public void Select(int usedVocabIndex, bool value)
        {
            facet.Select(usedVocabIndex, value);
        }

        public override Cell[] GetAllSelectedCells()
        {
            return facet?.AllSelectedCells();
        }

        public override Cell[] GetAppliedSelectedCells()
        {
            return facet?.AppliedSelectedCells();
        }

        protected override int ValueCount => facet.UsedFields.UsedVocabularySize;

        /// <summary>
        /// The value's rows in the filtered dataset and in all of it.
        /// </summary>
        protected override FacetViewLine ValueLine(int valueIdx)
        {
            var field = facet.UsedFields;
            return new FacetViewLine(field.UsedVocabCellByIdx(valueIdx), field.CurrentCounts[valueIdx], field.TotalCounts[valueIdx], facet.IsSelected(valueIdx));
        }

        protected override void SelectValue(int valueIdx, bool selected) => facet.Select(valueIdx, selected);

        /// <summary>
        /// Kept in the core, so that the saved state keeps it.
        /// </summary>
        protected override (SortOrderWithNone, FilterSortColumn) SortSetting
        {
            get => facet.PreSetSelection;
            set => facet.PreSetSelection = value;
        }

        internal override void Restore(Dataset original, FacetFieldProxies backingFieldRegistry,
                                       DefaultMemoryCache cache,
                                       CancellationToken cancel = default(CancellationToken))
        {
            var prx = backingFieldRegistry.getFieldProxy(original, _usedFieldNames[0]);
            InvalidateList();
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
