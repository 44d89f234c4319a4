using System.Collections.Generic;
using System.Threading;
using Morph.DataServices.Expressions.Library.Evaluation.Functions;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets.SpecialFacets;

/// <summary>
/// Core of the time periods facet over one date field: the period the dates are grouped by (Mode), the
/// selected periods and the sort the list is to be shown in.
/// </summary>
public sealed class TimePeriodsFacet : IFacetViewSupportEvaluator, IFacetRowFilter
{
    private DerivedCellSelection selection;
    private TimePeriodsMode mode;

    internal TimePeriodsFacet(IFacetFieldProxy field, TimePeriodsMode mode, IEnumerable<Cell> selected = null)
    {
        UsedFields = field;
        this.mode = mode;
        selection = new DerivedCellSelection(field, c => PeriodOf(c, mode), selected);
    }

    /// <summary>
    /// The core of a view whose field is gone: invalid, over no field.
    /// </summary>
    public static TimePeriodsFacet Invalid => new TimePeriodsFacet(new NullFieldProxy(), TimePeriodsMode.Year) { IsInvalid = true };

    public bool IsInvalid { get; private set; }

    public IFacetFieldProxy UsedFields { get; }

    public Field ReferencedField => UsedFields.ReferencedField;

    public Field[] UsedFieldArray => new[] { ReferencedField };

    /// <summary>
    /// Another mode groups the dates into other periods: the selection is dropped.
    /// </summary>
    public TimePeriodsMode Mode
    {
        get => mode;
        set
        {
            if (mode == value) return;
            mode = value;
            selection.Derive(c => PeriodOf(c, value));
            selection.Reset();
        }
    }

    /// <summary>
    /// The period of a date (a day number) as the date functions give it; Nothing for a cell that is no date.
    /// </summary>
    private static Cell PeriodOf(Cell cell, TimePeriodsMode mode)
    {
        if (cell is not Cell.Number n || !FunctionsDateTime.isValidDate.Invoke(n.Item)) return Cell.Nothing;
        return mode switch
        {
            TimePeriodsMode.Year => FunctionsDateTime.funYear(cell),
            TimePeriodsMode.YearQuarter => FunctionsDateTime.funYearQuarter(cell),
            TimePeriodsMode.YearMonth => FunctionsDateTime.funYearMonthWithDisplayType(FunctionsDateTime.YearDefault.Instance, FunctionsDateTime.DisplayType.InNumber, cell),
            TimePeriodsMode.YearWeekISO => FunctionsDateTime.funYearWeek(cell),
            _ => Cell.NewNumber(decimal.Floor(n.Item)),
        };
    }

    internal DerivedCellSelection Selection => selection;

    bool IFacetRowFilter.AffectsRows => selection.Applied.Count > 0;

    void IFacetRowFilter.Commit() => selection.Commit();

    Morph.DataServices.Aux.BitSet IFacetRowFilter.AppliedVocabSelection() => selection.AppliedVocabSelection();

    public SortOrderWithNone SortOrder { get; private set; }

    public FilterSortColumn SortMode { get; private set; }

    public HashSet<Cell> SelectedCells => selection.Pending;

    /// <summary>
    /// Builds the core over the field (its proxy is made here, from the memory cache) with the saved mode and
    /// sort; the selected periods are taken only when restoreSelection is set.
    /// </summary>
    internal static TimePeriodsFacet Rebuild(Field field, TimePeriodsSavedState state, bool restoreSelection,
                                             IFacetMemoryCache cache, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var selected = restoreSelection ? state.State?.SelectedCells : null;
        return new TimePeriodsFacet(FacetUtils.CreateProxyForField(field, cache), state.Mode, selected)
        {
            SortOrder = state.SortOrder,
            SortMode = state.SortColumn,
        };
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
