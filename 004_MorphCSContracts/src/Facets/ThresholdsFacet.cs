using System;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

/// <summary>
/// Core of the numeric thresholds facet: the sorted thresholds split the numbers of the field into zones
/// (one more zone than thresholds, bounds taken as Mode says), and a flag per zone tells whether it is
/// selected.
/// </summary>
public sealed class ThresholdsFacet : IBasicFacet
{
    public ThresholdsFacet(IFacetFieldProxy field)
    {
        UsedFields = field;
    }

    public IFacetFieldProxy UsedFields { get; }

    public Field ReferencedField => UsedFields.ReferencedField;

    public Field[] UsedFieldArray => new[] { ReferencedField };

    public decimal[] Thresholds { get; private set; } = Array.Empty<decimal>();

    public ThresholdsMode Mode { get; private set; }

    public SortOrderWithNone SortOrder { get; private set; }

    public FilterSortColumn SortMode { get; private set; }

    /// <summary>
    /// One flag per zone.
    /// </summary>
    public bool[] ZoneFlags { get; private set; } = Array.Empty<bool>();

    /// <summary>
    /// Builds the core with the saved thresholds, mode and sort; the zone flags are taken only when
    /// restoreSelection is set.
    /// </summary>
    internal static ThresholdsFacet Create(IFacetFieldProxy field, bool restoreSelection, ThresholdsSavedState state)
    {
        var facet = new ThresholdsFacet(field)
        {
            Thresholds = state.SortedThresholds ?? Array.Empty<decimal>(),
            Mode = state.Mode,
            SortOrder = state.SortOrder,
            SortMode = state.SortColumn,
        };
        if (restoreSelection && state.State?.ZoneFlags != null)
        {
            facet.ZoneFlags = state.State.ZoneFlags;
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
