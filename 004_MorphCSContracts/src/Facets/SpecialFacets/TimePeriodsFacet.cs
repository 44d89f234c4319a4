using System.Collections.Generic;
using System.Threading;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets.SpecialFacets;

/// <summary>
/// Core of the time periods facet over one date field: the period the dates are grouped by (Mode), the
/// selected periods and the sort the list is to be shown in.
/// </summary>
public sealed class TimePeriodsFacet : IFacetViewSupportEvaluator
{
    private TimePeriodsFacet(IFacetFieldProxy field, TimePeriodsMode mode)
    {
        UsedFields = field;
        Mode = mode;
    }

    public IFacetFieldProxy UsedFields { get; }

    public Field ReferencedField => UsedFields.ReferencedField;

    public Field[] UsedFieldArray => new[] { ReferencedField };

    public TimePeriodsMode Mode { get; set; }

    public SortOrderWithNone SortOrder { get; private set; }

    public FilterSortColumn SortMode { get; private set; }

    public HashSet<Cell> SelectedCells { get; private set; } = new HashSet<Cell>(CellEqualityComparer.Instance);

    /// <summary>
    /// Builds the core over the field (its proxy is made here, from the memory cache) with the saved mode and
    /// sort; the selected periods are taken only when restoreSelection is set.
    /// </summary>
    internal static TimePeriodsFacet Rebuild(Field field, TimePeriodsSavedState state, bool restoreSelection,
                                             IFacetMemoryCache cache, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var facet = new TimePeriodsFacet(FacetUtils.CreateProxyForField(field, cache), state.Mode)
        {
            SortOrder = state.SortOrder,
            SortMode = state.SortColumn,
        };
        if (restoreSelection && state.State?.SelectedCells != null)
        {
            facet.SelectedCells = new HashSet<Cell>(state.State.SelectedCells, CellEqualityComparer.Instance);
        }
        return facet;
    }

    public FacetSavedStateBase SaveState(bool withData)
    {
        var state = new TimePeriodsSavedState
        {
            FieldName = ReferencedField.Name,
            Mode = Mode,
            SortOrder = SortOrder,
            SortColumn = SortMode,
        };
        if (withData)
        {
            state.State = new BasicSelectionState { SelectedCells = new HashSet<Cell>(SelectedCells, CellEqualityComparer.Instance) };
        }
        return state;
    }
}
