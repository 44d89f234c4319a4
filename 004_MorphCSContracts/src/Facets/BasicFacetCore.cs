using System.Collections.Generic;
using System.Threading;
using Morph.DataServices.Aux;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

/// <summary>
/// Core of the basic (values) facet: which entries of the field's used vocabulary are selected, and the sort
/// the list is to be shown in.
/// </summary>
public sealed class BasicFacetCore : FacetCore, IFacetRowFilter
{
    private BitSet selection;
    private BitSet applied;

    public BasicFacetCore(IFacetFieldProxy field)
        : base(field)
    {
        selection = new BitSet(field.UsedVocabularySize);
        applied = new BitSet(field.UsedVocabularySize);
    }

    /// <summary>
    /// The core of a view whose field is gone: invalid, over no field.
    /// </summary>
    public static BasicFacetCore Invalid => new BasicFacetCore(new NullFieldProxy()) { IsInvalid = true };

    public bool IsInvalid { get; private set; }

    /// <summary>
    /// Selects or unselects one entry of the used vocabulary (pending until applied).
    /// </summary>
    public void Select(int usedVocabIndex, bool value) => selection.Set(usedVocabIndex, value);

    public bool IsSelected(int usedVocabIndex) => selection.Get(usedVocabIndex);

    public bool HasSelection => selection.Any();

    public bool Changed => !selection.Equals(applied);

    /// <summary>
    /// Nothing selected keeps every row.
    /// </summary>
    public bool AffectsFilteredDataset => applied.Any();

    public void Reset() => selection = new BitSet(UsedFields.UsedVocabularySize);

    public void Revert() => selection = Copy(applied);

    public Cell[] AllSelectedCells() => FacetUtils.CollectSelectedCellsUsingSelection(UsedFields, selection);

    public Cell[] AppliedSelectedCells() => FacetUtils.CollectSelectedCellsUsingSelection(UsedFields, applied);

    private static BitSet Copy(BitSet bits)
    {
        var copy = new BitSet(bits.BitCount);
        bits.CopyTo(copy);
        return copy;
    }

    bool IFacetRowFilter.AffectsRows => AffectsFilteredDataset;

    void IFacetRowFilter.Commit() => applied = Copy(selection);

    BitSet IFacetRowFilter.AppliedVocabSelection() => applied;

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
        ((IFacetRowFilter)core).Commit();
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
