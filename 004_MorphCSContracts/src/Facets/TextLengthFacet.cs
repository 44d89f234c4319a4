using System.Collections.Generic;
using System.Threading;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

/// <summary>
/// Core of the text-length facet over one field: the selected cells of its list (the lengths of the texts, a
/// number each, and Nothing for the cells that are no text), and the sort the list is to be shown in.
/// </summary>
public sealed class TextLengthFacet : IBasicFacet, IFacetRowFilter
{
    private DerivedCellSelection selection;

    internal TextLengthFacet(IFacetFieldProxy field, IEnumerable<Cell> selected = null)
    {
        UsedFields = field;
        selection = new DerivedCellSelection(field, LengthOf, selected);
    }

    private static Cell LengthOf(Cell cell) => cell is Cell.Text t ? Cell.NewNumber(t.Item.Length) : Cell.Nothing;

    /// <summary>
    /// The core of a view whose field is gone: invalid, over no field.
    /// </summary>
    public static TextLengthFacet Invalid => new TextLengthFacet(new NullFieldProxy()) { IsInvalid = true };

    public bool IsInvalid { get; private set; }

    internal DerivedCellSelection Selection => selection;

    bool IFacetRowFilter.AffectsRows => selection.Applied.Count > 0;

    void IFacetRowFilter.Commit() => selection.Commit();

    Morph.DataServices.Aux.BitSet IFacetRowFilter.AppliedVocabSelection() => selection.AppliedVocabSelection();

    public IFacetFieldProxy UsedFields { get; }

    public Field ReferencedField => UsedFields.ReferencedField;

    public Field[] UsedFieldArray => new[] { ReferencedField };

    public SortOrderWithNone SortOrder { get; private set; }

    public FilterSortColumn SortMode { get; private set; }

    public HashSet<Cell> SelectedCells => selection.Pending;

    /// <summary>
    /// Builds the core over the field itself (its proxy is made here, from the memory cache); the saved cells
    /// are taken only when restoreSelection is set.
    /// </summary>
    internal static TextLengthFacet Create(Field field, TextLengthSavedState state, bool restoreSelection,
                                           IFacetMemoryCache cache, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var selected = restoreSelection ? state.State?.SelectedCells : null;
        return new TextLengthFacet(FacetUtils.CreateProxyForField(field, cache), selected)
        {
            SortOrder = state.SortOrder,
            SortMode = state.SortColumn,
        };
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
