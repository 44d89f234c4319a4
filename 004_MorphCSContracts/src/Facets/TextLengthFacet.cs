using System.Collections.Generic;
using System.Threading;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

/// <summary>
/// Core of the text-length facet over one field: the selected cells of its list, and the sort the list is
/// to be shown in.
/// </summary>
public sealed class TextLengthFacet : IBasicFacet
{
    private TextLengthFacet(IFacetFieldProxy field)
    {
        UsedFields = field;
    }

    public IFacetFieldProxy UsedFields { get; }

    public Field ReferencedField => UsedFields.ReferencedField;

    public Field[] UsedFieldArray => new[] { ReferencedField };

    public SortOrderWithNone SortOrder { get; private set; }

    public FilterSortColumn SortMode { get; private set; }

    public HashSet<Cell> SelectedCells { get; private set; } = new HashSet<Cell>(CellEqualityComparer.Instance);

    /// <summary>
    /// Builds the core over the field itself (its proxy is made here, from the memory cache); the saved cells
    /// are taken only when restoreSelection is set.
    /// </summary>
    internal static TextLengthFacet Create(Field field, TextLengthSavedState state, bool restoreSelection,
                                           IFacetMemoryCache cache, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var facet = new TextLengthFacet(FacetUtils.CreateProxyForField(field, cache))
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
        var state = new TextLengthSavedState
        {
            FieldName = ReferencedField.Name,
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
