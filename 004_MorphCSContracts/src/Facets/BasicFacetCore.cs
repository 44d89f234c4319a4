using System.Collections.Generic;
using System.Threading;
using Morph.DataServices.Aux;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

/// <summary>
/// Core of the basic (values) facet: which entries of the field's used vocabulary are selected, and the sort
/// the list is to be shown in.
/// </summary>
public sealed class BasicFacetCore : FacetCore
{
    private BitSet selection;

    public BasicFacetCore(IFacetFieldProxy field)
        : base(field)
    {
        selection = new BitSet(field.UsedVocabularySize);
    }

    /// <summary>
    /// The sort order and column to show the list in.
    /// </summary>
    public (SortOrderWithNone, FilterSortColumn) PreSetSelection { get; set; }

    /// <summary>
    /// Builds the core over the field. A null selection state leaves nothing selected. The memory cache is not
    /// needed here: the selection is a bit per used vocabulary entry.
    /// </summary>
    internal static BasicFacetCore Create(IFacetFieldProxy field, BasicSelectionState state, IFacetMemoryCache cache,
                                          SortOrderWithNone sortOrder, FilterSortColumn sortColumn,
                                          CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var core = new BasicFacetCore(field) { PreSetSelection = (sortOrder, sortColumn) };
        core.RestoreState(state?.SelectedCells);
        return core;
    }

    /// <summary>
    /// Selects the used vocabulary entries whose cell is in cells; cells the field does not hold are dropped.
    /// </summary>
    public void RestoreState(HashSet<Cell> cells)
    {
        var restored = new BitSet(UsedFields.UsedVocabularySize);
        if (cells != null && cells.Count > 0)
        {
            for (int i = 0; i < UsedFields.UsedVocabularySize; i++)
            {
                if (cells.Contains(UsedFields.UsedVocabCellByIdx(i)))
                {
                    restored.Set(i, true);
                }
            }
        }
        selection = restored;
    }

    public override FacetSavedStateBase SaveState(bool withData)
    {
        var state = new BasicFilterSavedState
        {
            FieldName = ReferencedField.Name,
            SortOrder = PreSetSelection.Item1,
            SortColumn = PreSetSelection.Item2,
        };
        if (withData)
        {
            state.State = new BasicSelectionState
            {
                SelectedCells = new HashSet<Cell>(FacetUtils.CollectSelectedCellsUsingSelection(UsedFields, selection), CellEqualityComparer.Instance)
            };
        }
        return state;
    }
}
