using Morph.FSContracts;
using System;
using System.Linq;
using System.Threading;

namespace Morph.CSContracts.Facets
{
	/// <summary>
	/// Facet that can list/sort/filter/choose and transform values of cells of a dataset
	/// </summary>
	public class BasicFacetView : VocabularyFacetView
    {
        private BasicFacetCore _facet;

        /// <summary>
        /// The field name is captured here so a restore can look the field up again after the core
        /// has been dropped.
        /// </summary>
        private BasicFacetView(DatasetFacetService owner, BasicFacetCore core) : base(Cell.Nothing)
        {
	        _owner = owner;
			_facet = core;
	        _usedFieldNames = new []{core.ReferencedField.Name };
			// Up to 300,000 vocabulary entries the view works synchronously; larger vocabularies
			// switch to asynchronous mode. The same threshold is reapplied after each restore.
			_syncMode = _facet.FullVocabulary.Length <= /*>ign*/300_000/*lan<*/;
        }
        #region VocabularyFacetView


        public override int UnfilteredLength
        {
	        // After disposal the core is null, so the length reads zero and the view counts as
	        // invalid.
	        get { return _facet?.UsedVocabularySize ?? 0;}
        }
        
        public override bool IsInvalid
        {
	        get { return _facet == null || _facet.IsInvalid; }
        }

        #endregion
        #region FacetViewBase

        public override bool SupportsToActionConversion => true;

        public override FacetToActionsConverter CreateConverter()
		{
			return new FacetToActionsConverter.Basic(FacetCore.ReferencedField.Name, Selection.Count);
		}

		internal override BasicFacetCore FacetCore => _facet;

        #endregion

		internal static BasicFacetView Create(DatasetFacetService owner, BasicFacetCore core)
		{
			return new BasicFacetView(owner, core);
		}

	    protected override void DisposeOfFacet()
	    {
		    _facet = null;
	    }

	    internal override void RestoreFacetState(Dataset sourceDs, SavedState state, DefaultMemoryCache cache, CancellationToken cancellationToken = default)
		{	        
	        var bf = _owner.ProxyFactory.GetFacetField(sourceDs, _usedFieldNames[0]);

	        // The core is marked invalid first, so a missing field leaves the view invalid instead
	        // of holding the previous core.
	        _facet = BasicFacetCore.Invalid;
	        if(bf == null) return;

	        var bfc = new BasicFacetCore(bf, cache);
	        _facet = bfc; //always replace, so that Selection, etc. are properly initialized, and invalid is false
	        _syncMode = _facet.FullVocabulary.Length <= /*>ign*/300_000/*lan<*/;
	        if(state == null) return; //in this case the facetview contains no selection, yet, so we're done

	        var bfss = state as BasicFilterSavedState;
	        bfc.RestoreState(bfss?.State?.SelectedCells);
			bfc.PreSetSelection = new ValueTuple<SortOrderWithNone, FilterSortColumn>(bfss.SortOrder, bfss.SortColumn);

			//If the full vocabulary (minus blanks) of the referenced field is larger then 300k, we might take too long to do the selection/sorting synchronously, which
	        //could cause timeouts, so do this asynchronously, in that case. The actor model will anyway have to have one of the tasks to run in the sequence to be a blocking one
	        _syncMode = _facet.FullVocabulary.Length <= /*>ign*/300_000/*lan<*/;
		}
	}
}
