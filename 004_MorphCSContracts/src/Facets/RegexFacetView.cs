/*
 * A view over a regex facet for one field. It forwards pattern, selection, reset and revert calls
 * to the wrapped RegExFacet. SetPattern runs directly for small vocabularies. For large ones it
 * runs on the thread pool under a linked cancellation source, cancelling any earlier background
 * run first. Restore rebuilds the facet only when both the field proxy and a saved state exist,
 * and otherwise leaves the empty facet in place.
 */
using Morph.DataServices;
using Morph.FSContracts;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.Facets
{
    public class RegexFacetView : FacetViewBase
    {
        private RegExFacet facet;

        /// <summary>
        /// Belongs to the most recent background pattern run; it is replaced on each large
        /// SetPattern and cancelled on Dispose.
        /// </summary>
        protected CancellationTokenSource _setPatternCts;

        private RegexFacetView(DatasetFacetService owner, RegExFacet cf)
        {
            _owner = owner;
            facet = cf;
            _usedFieldNames = new[] { cf.UsedFields.ReferencedField.Name };
        }

        internal override IFacetBackingField internalBackingField()
        {
            return facet;
        }

        public bool HasChanges => facet.hasChanges();

        public bool HasSelection => facet.hasSelection();

        /// <summary>
        /// Needs a non-blank pattern that currently filters the dataset.
        /// </summary>
        public override bool SupportsToActionConversion =>
            !string.IsNullOrWhiteSpace(facet.getPattern()) && facet.affectsFilteredDataset();

        public bool CaseInsensitive => facet?.caseInsensitive ?? false;

        public string Pattern => facet?.getPattern() ?? string.Empty;

        public override bool AffectsFilteredDataset => facet.affectsFilteredDataset();

        public override bool IsInvalid => facet == null || facet.invalid;

        public override FacetToActionsConverter CreateConverter()
        {
            return new FacetToActionsConverter.RegExpression(internalBackingField().UsedFields.ReferencedField.Name,
                                                             _owner.OriginalDataset.FieldNames,
                                                             Pattern, facet.getModel().Mode, facet.caseInsensitive);
        }

        public RegexFacetState GetDisplayData()
        {
            this.WaitUpdate();
            return facet?.getView();
        }

        /// <summary>
        /// Sets pattern.
        /// </summary>
        public Task SetPattern(string pattern, bool caseInsensitive, CancellationToken outerToken)
        {
            void setPatternSt(CancellationToken cancellationToken)
            {
                facet.setPattern(pattern, caseInsensitive, cancellationToken);
            }
            // With fewer than 20000 used vocabulary entries, for example 5000, the pattern is
            // applied on the caller's thread with the caller's token and an already completed task
            // is returned.
            if (internalBackingField().UsedFields.UsedVocabularySize < 20000) {
                setPatternSt(outerToken);
                return Task.CompletedTask;
            }
            else 
            {
                // Cancels and disposes the previous run's source first, so only the newest pattern
                // keeps working.
                _setPatternCts?.Cancel();
                _setPatternCts?.Dispose();
                _setPatternCts = _owner.ComposeLinkedToken(outerToken);
                // Marks the view as updating so IsUpdating reports true while the background run
                // is pending.
                internalSwapState(FacetStatus.Updating);
                // Captured in a local so the task keeps this run's token even if a later call
                // replaces the field.
                var token = _setPatternCts.Token;
                return Task.Run(() => setPatternSt(token));
            }
        }

        public void SetSelection(RegexSelection sel)
        {
            facet.setPattern(sel);
        }

        internal static RegexFacetView Create(DatasetFacetService owner, RegExFacet cf)
        {
            return new RegexFacetView(owner, cf);
        }

        internal override void Restore(Dataset original, FacetFieldProxies backingFieldRegistry,
                                       DefaultMemoryCache cache,
                                       CancellationToken cancel = default(CancellationToken))
        {
            var prx = backingFieldRegistry.getFieldProxy(original, _usedFieldNames[0]);
            // The empty facet is left in place when the field is missing or no saved state exists.
            facet = RegExFacet.EmptyFacet;
            if (prx == null) return;

            // Unlike the profiler view, a found field without saved state is not rebuilt.
            if (latestState == null) return;

            var state = latestState as RegexSavedState;
            var pf = RegExFacet.Create(prx, state, true, cancel);
            facet = pf;
            if (state?.State?.Options != null) {
                facet.setPattern(state.State.Options);
            }
        }

        public override void Dispose()
        {
            // Cancels any pending background pattern run before the facet reference is dropped.
            _setPatternCts?.Cancel();
            _setPatternCts?.Dispose();
            _setPatternCts = null;
            facet = null;
        }

        protected override void ResetImpl()
        {
            facet.reset();
        }

        public override void Revert()
        {
            facet.revert();
        }
    }
}
