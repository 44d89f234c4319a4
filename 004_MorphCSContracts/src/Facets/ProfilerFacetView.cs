/*
 * A view over a profiler facet for one field. Most calls are forwarded to the wrapped
 * ProfileFacet, and several return null or do nothing once Dispose has cleared it. Restore
 * rebuilds the facet from the field proxy registry and reapplies the options kept in latestState.
 * If the field cannot be found, the shared empty facet is used instead.
 */
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.DataServices.Profiling;
using Morph.FSContracts;
using System.Threading;

namespace Morph.CSContracts.Facets
{
    public class ProfilerFacetView : FacetViewBase
    {
        private ProfileFacet facet;

        private ProfilerFacetView(DatasetFacetService owner, ProfileFacet cf)
        {
            _owner = owner;
            facet = cf;
            // Exactly one field name is recorded; Restore looks it up again by position zero.
            _usedFieldNames = new[] { cf.UsedFields.ReferencedField.Name };
        }

        public override bool IsInvalid => facet == null || facet.invalid;

        internal override IFacetBackingField internalBackingField()
        {
            return facet;
        }

        public override bool AffectsFilteredDataset => facet.affectsFilteredDataset();

        public bool HasChanges => facet.hasChanges();

        public bool HasSelection => facet.hasSelection();

        /// <summary>
        /// Always true here, unlike the base class.
        /// </summary>
        public override bool SupportsToActionConversion => true;

        public override FacetToActionsConverter CreateConverter()
        {
            return new FacetToActionsConverter.Profiler(internalBackingField().UsedFields.ReferencedField.Name,
                                                        facet.getModel());
        }

        internal static ProfilerFacetView Create(DatasetFacetService owner, ProfileFacet cf)
        {
            return new ProfilerFacetView(owner, cf);
        }

        public ProfilerFacetState GetDisplayData()
        {
            WaitUpdate();
            // Returns null after Dispose because facet is then null.
            return facet?.getView();
        }

        public void SetSelectionState(ProfilerFacetOptions options)
        {
            facet?.setModel(options);
        }

        public override void Dispose()
        {
            facet = null;
        }

        protected override void ResetImpl()
        {
            facet?.reset();
        }

        public override void Revert()
        {
            facet?.revert();
        }

        public Cell[] GetAllSelectedCells()
        {
            return facet?.getAllSelectedCells();
        }

        public Cell[] GetAppliedSelectedCells()
        {
            return facet?.getAppliedSelectedCells();
        }

        internal override void Restore(Dataset original, FacetFieldProxies backingFieldRegistry,
                                       DefaultMemoryCache cache,
                                       CancellationToken cancel = default(CancellationToken))
        {
            var prx = backingFieldRegistry.getFieldProxy(original, _usedFieldNames[0]);
            // Assigned before the lookup so facet is not null even when the field is missing from
            // the dataset.
            facet = ProfileFacet.EmptyFacet;
            if (prx != null) {
                var pf = new ProfileFacet(prx);
                facet = pf;
                // Only a ProfilerSavedState is reapplied; any other saved state type becomes null
                // through the cast and is skipped.
                if (latestState != null) {
                    var state = latestState as ProfilerSavedState;
                    // Options is a struct, so this check passes whenever the saved state and its
                    // SelectionState exist.
                    if (state?.State?.Options != null) {
                        facet.setModel(state.State.Options);
                    }
                }
            }
        }
    }
}
