/*
 * Presents a ThresholdsFacet as a list view and forwards lines, counts, sorting, selection and
 * threshold edits to it. CreateConverter turns the facet's selected regions and mode into a
 * thresholds action converter. RestoreFacetAsync rebuilds the facet from a field proxy and an
 * optional ThresholdsSavedState. The constructor is private, so instances come only from
 * ThresholdsFacetViewInternal. Dispose clears the owner and the facet, after which IsInvalid
 * reports true.
 */
using System.Threading.Tasks;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

public class ThresholdsFacetView : ListBasedFacetView
{
    ThresholdsFacet _backingFacet;

    ThresholdsFacetView(
      DatasetFacetService owner,
      ThresholdsFacet backingFacet)
    : base()
    {
        this._owner = owner;
        this._backingFacet = backingFacet;
        this._usedFieldNames = new string[] { backingFacet.ReferencedField.Name };
    }

    /// <summary>
    /// Equal to Length, and FetchState also reports Length for both values.
    /// </summary>
    public override int UnfilteredLength => this.Length;

    public override bool IsInvalid => 
        this._backingFacet == null || this._backingFacet.IsInvalid;

    public override bool SupportsToActionConversion => true;

    public override FacetToActionsConverter CreateConverter()
    {
        // The flag is true only in LowerInclusiveUpperExclusive mode, and it travels to the
        // converter together with the regions and the NaN flag.
        var flag = this._backingFacet.Mode == ThresholdsMode.LowerInclusiveUpperExclusive;
        var selectedRegions = this._backingFacet.GetSelectedRegions();
        return new FacetToActionsConverter.Thresholds(
                this._backingFacet.ReferencedField.FutureOrCurrentName,
                selectedRegions.IncludeNaNs,
                flag,
                selectedRegions.Regions);
    }

    internal static ThresholdsFacetView ThresholdsFacetViewInternal(
      DatasetFacetService owner,
      ThresholdsFacet backingFacet)
    {
        return new ThresholdsFacetView(owner, backingFacet);
    }

    public override int Length => this._backingFacet.Length;

    public override void Select(SelectOperation op)
    {
        this.EnsureValid();
        this._backingFacet?.Select(op);
    }

    internal override IBasicFacet BackingFacet => this._backingFacet;

    public override bool AffectsFilteredDataset => this._backingFacet.AffectsFilteredDataset;

    /// <summary>
    /// Returns the facet's Thresholds array as it stands after the update, or an empty array when
    /// there is no backing facet.
    /// </summary>
    public decimal[] SetThresholds(
      ThresholdsMode mode,
      System.Collections.Generic.List<decimal> thresholds)
    {
        if (this._backingFacet != null)
        {
            this._backingFacet.SetThresholds(mode, thresholds);
            return this._backingFacet.Thresholds;
        }
        return System.Array.Empty<decimal>();
    }

    /// <summary>
    /// Reads both values straight from the backing facet, so a facet must be present.
    /// </summary>
    public (ThresholdsMode, decimal[]) GetThresholds() => 
        (this._backingFacet.Mode, this._backingFacet.Thresholds);

    /// <summary>
    /// AllValuesUnique is always false for this view.
    /// </summary>
    public override BasicFacetState FetchState() => 
        new BasicFacetState
        {
            Length = this.Length,
            UnfilteredLength = this.Length,
            AppliedSelectedCount = this._backingFacet.SelectedCountInView,
            SortOrder = this._backingFacet.SortOrder,
            SortMode = this._backingFacet.SortMode,
            Changed = this._backingFacet.Changed,
            AllValuesUnique = false
        };

    public override FacetViewLine GetLine(int idx)
    {
        this.EnsureValid();
        var line = this._backingFacet.GetLine(idx);
        // Copies the backing line's cell, count, total and selected flag into a view line.
        return new FacetViewLine(line.Cell, line.Count, line.Total, line.Selected);
    }

    public override void Dispose()
    {
        this._owner = null;
        this._backingFacet = null;
    }

    /// <summary>
    /// The sort runs synchronously and the task returned is already complete; the backing Sort
    /// takes the order first and the column second.
    /// </summary>
    public override Task Sort(
      FilterSortColumn sortMode,
      SortOrderWithNone order,
      System.Threading.CancellationToken cancellationToken = default)
    {
        this._backingFacet?.Sort(order, sortMode);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Reset is sent as a Reset select operation, whereas Revert validates first and calls the
    /// facet's own Reset.
    /// </summary>
    protected override void ResetImpl() => 
        this._backingFacet?.Select(new SelectOperation.Reset());

    public override void Revert()
    {
        this.EnsureValid();
        this._backingFacet?.Reset();
    }

    internal override void RestoreFacetAsync(
        Dataset dataset,
        FacetFieldProxyCollection proxies,
        DefaultMemoryCache cache,
        System.Threading.CancellationToken cancellationToken = default)
    {
        var field = proxies.GetFacetFieldByName(dataset, this._usedFieldNames[0]);
        // The empty placeholder is installed first, so an unknown field name leaves the view with
        // an empty facet rather than the old one.
        this._backingFacet = ThresholdsFacet.EmptyThresholdsFacet;
        if (field == null)
        {
            return;
        }
        
        if (this._savedState == null)
        {
            // Without saved state the facet starts fresh on the found field.
            this._backingFacet = new ThresholdsFacet(field);
            return;
        }

        var td = this._savedState as ThresholdsSavedState;
        // The second argument fills the restore-selection slot that
        // ThresholdsSavedState.SpecificRestore uses, so the saved zone selection is applied.
        var backingFacet = ThresholdsFacet.Create(field, true, td);
        this._backingFacet = backingFacet;
    }

    /// <summary>
    /// Null when there is no backing facet.
    /// </summary>
    public override Cell[] GetAllSelectedCells() => 
        this._backingFacet?.GetAllSelectedCells();

    public override Cell[] GetAppliedSelectedCells() => 
        this._backingFacet?.GetAppliedSelectedCells();
}
