using System;
using System.Collections.Generic;
using System.Linq;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

/// <summary>
/// Core of the numeric thresholds facet: the sorted thresholds split the numbers of the field into zones
/// (one more zone than thresholds, bounds taken as Mode says), and a flag per zone tells whether it is
/// selected.
/// </summary>
public sealed class ThresholdsFacet : IBasicFacet, IFacetRowFilter
{
    private DerivedCellSelection selection;

    public ThresholdsFacet(IFacetFieldProxy field)
    {
        UsedFields = field;
        selection = new DerivedCellSelection(field, ZoneOf, null);
    }

    /// <summary>
    /// The core of a view whose field is gone: invalid, over no field.
    /// </summary>
    public static ThresholdsFacet Invalid => new ThresholdsFacet(new NullFieldProxy()) { IsInvalid = true };

    public bool IsInvalid { get; private set; }

    public IFacetFieldProxy UsedFields { get; }

    public Field ReferencedField => UsedFields.ReferencedField;

    public Field[] UsedFieldArray => new[] { ReferencedField };

    public decimal[] Thresholds { get; private set; } = Array.Empty<decimal>();

    public ThresholdsMode Mode { get; private set; }

    /// <summary>
    /// The zone of a cell, as a number: n thresholds make the zones 0 (below the first) to n (above the last),
    /// the mode telling which side a value equal to a threshold falls on; zone n + 1 holds what is no number.
    /// </summary>
    private Cell ZoneOf(Cell cell)
    {
        if (cell is not Cell.Number n) return Cell.NewNumber(Thresholds.Length + 1);
        var lowerInclusive = Mode == ThresholdsMode.LowerInclusiveUpperExclusive;
        return Cell.NewNumber(Thresholds.Count(t => lowerInclusive ? t <= n.Item : t < n.Item));
    }

    /// <summary>
    /// New thresholds (sorted, each once) make new zones: the selection is dropped.
    /// </summary>
    public void SetThresholds(ThresholdsMode mode, IEnumerable<decimal> thresholds)
    {
        Mode = mode;
        Thresholds = thresholds.Distinct().OrderBy(t => t).ToArray();
        selection.Derive(ZoneOf);
        selection.Reset();
    }

    /// <summary>
    /// One flag per zone (see ZoneOf), the pending selection.
    /// </summary>
    public bool[] ZoneFlags
    {
        get => Enumerable.Range(0, Thresholds.Length + 2).Select(z => selection.Pending.Contains(Cell.NewNumber(z))).ToArray();
        private set
        {
            selection.Reset();
            for (int z = 0; z < value.Length; z++)
            {
                selection.Select(Cell.NewNumber(z), value[z]);
            }
        }
    }

    internal DerivedCellSelection Selection => selection;

    bool IFacetRowFilter.AffectsRows => selection.Applied.Count > 0;

    void IFacetRowFilter.Commit() => selection.Commit();

    Morph.DataServices.Aux.BitSet IFacetRowFilter.AppliedVocabSelection() => selection.AppliedVocabSelection();

    public SortOrderWithNone SortOrder { get; private set; }

    public FilterSortColumn SortMode { get; private set; }

    /// <summary>
    /// Builds the core with the saved thresholds, mode and sort; the zone flags are taken only when
    /// restoreSelection is set.
    /// </summary>
    internal static ThresholdsFacet Create(IFacetFieldProxy field, bool restoreSelection, ThresholdsSavedState state)
    {
        var facet = new ThresholdsFacet(field)
        {
            SortOrder = state.SortOrder,
            SortMode = state.SortColumn,
        };
        facet.SetThresholds(state.Mode, state.SortedThresholds ?? Array.Empty<decimal>());
        if (restoreSelection && state.State?.ZoneFlags != null)
        {
            facet.ZoneFlags = state.State.ZoneFlags;
            facet.selection.Commit();
        }
        return facet;
    }

    public FacetSavedStateBase SaveState(bool withData)
    {
        var state = new ThresholdsSavedState
        {
            FieldName = ReferencedField.Name,
            SortedThresholds = Thresholds,
            Mode = Mode,
            SortOrder = SortOrder,
            SortColumn = SortMode,
        };
        if (withData)
        {
            state.State = new ThresholdsSavedState.SelectionState { ZoneFlags = ZoneFlags };
        }
        return state;
    }
}
