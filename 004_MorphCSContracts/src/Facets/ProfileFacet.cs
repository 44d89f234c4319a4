using System.Linq;
using Morph.DataServices.Aux;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

/// <summary>
/// Core of the profiler facet: which categories of cells (nulls, booleans, errors, text, numbers and their
/// sub-modes) of the field are selected. The model is the pending selection; the applied one filters the rows.
/// </summary>
public sealed class ProfileFacet : IFacetBackingField, IFacetRowFilter
{
    private ProfilerFacetOptions model;
    private ProfilerFacetOptions applied;

    public ProfileFacet(IFacetFieldProxy field)
    {
        UsedFields = field;
    }

    /// <summary>
    /// The core of a view whose field is gone: invalid, over no field.
    /// </summary>
    public static ProfileFacet EmptyFacet => new ProfileFacet(new NullFieldProxy()) { invalid = true };

    public bool invalid { get; private set; }

    public IFacetFieldProxy UsedFields { get; }

    public Field[] UsedFieldArray => new[] { UsedFields.ReferencedField };

    /// <summary>
    /// Builds the core over the field; the saved options are applied only when keepData is set, otherwise
    /// the core keeps the default model (every category off).
    /// </summary>
    internal static ProfileFacet Create(IFacetFieldProxy field, bool keepData, ProfilerSavedState state)
    {
        var facet = new ProfileFacet(field);
        if (keepData && state?.State != null)
        {
            facet.setModel(state.State.Options);
            facet.Commit();
        }
        return facet;
    }

    public ProfilerFacetOptions getModel() => model;

    public void setModel(ProfilerFacetOptions options)
    {
        model = options;
    }

    public bool hasChanges() => !model.Equals(applied);

    public bool hasSelection() => !model.NoneSelected;

    public bool affectsFilteredDataset() => !applied.NoneSelected;

    public void reset() => model = default;

    public void revert() => model = applied;

    /// <summary>
    /// The total and current (filtered) row counts of every category, with the pending model.
    /// </summary>
    public ProfilerFacetState getView()
    {
        var counts = new CountPair[(int)CellCategory.CategoryCount];
        var total = UsedFields.TotalCounts;
        var current = UsedFields.CurrentCounts;
        for (int i = 0; i < UsedFields.UsedVocabularySize; i++)
        {
            var cell = UsedFields.UsedVocabCellByIdx(i);
            for (var c = CellCategory.Null; c < CellCategory.CategoryCount; c++)
            {
                if (IsOfCategory(cell, c))
                {
                    counts[(int)c].Total += total[i];
                    counts[(int)c].Current += current[i];
                }
            }
        }
        return new ProfilerFacetState(counts, model);
    }

    public Cell[] getAllSelectedCells() => SelectedCells(model);

    public Cell[] getAppliedSelectedCells() => SelectedCells(applied);

    private Cell[] SelectedCells(ProfilerFacetOptions options) =>
        Enumerable.Range(0, UsedFields.UsedVocabularySize).Select(i => UsedFields.UsedVocabCellByIdx(i))
                  .Where(c => IsSelected(c, options)).ToArray();

    bool IFacetRowFilter.AffectsRows => affectsFilteredDataset();

    void IFacetRowFilter.Commit() => Commit();

    private void Commit() => applied = model;

    BitSet IFacetRowFilter.AppliedVocabSelection()
    {
        var selection = new BitSet(UsedFields.UsedVocabularySize);
        for (int i = 0; i < UsedFields.UsedVocabularySize; i++)
        {
            selection.Set(i, IsSelected(UsedFields.UsedVocabCellByIdx(i), applied));
        }
        return selection;
    }

    /// <summary>
    /// A cell is kept when its kind is selected and, for text and numbers, it is of the selected sub-mode.
    /// </summary>
    private static bool IsSelected(Cell cell, ProfilerFacetOptions options)
    {
        if (cell.IsNothing) return options.Nulls;
        if (cell.IsBoolean) return options.Booleans;
        if (cell.IsError) return options.Errors;
        if (cell.IsText)
        {
            return options.Text && options.TextMode switch
            {
                ProfilerFacetOptions.TextCategory.All => IsOfCategory(cell, CellCategory.Text_All),
                ProfilerFacetOptions.TextCategory.Empty => IsOfCategory(cell, CellCategory.Text_Empty),
                ProfilerFacetOptions.TextCategory.NonEmpty => IsOfCategory(cell, CellCategory.Text_NonEmpty),
                _ => false,
            };
        }
        return options.Numbers && options.NumbersMode switch
        {
            ProfilerFacetOptions.NumberCategory.All => IsOfCategory(cell, CellCategory.Number_All),
            ProfilerFacetOptions.NumberCategory.Integer => IsOfCategory(cell, CellCategory.Number_Integer),
            ProfilerFacetOptions.NumberCategory.NonInteger => IsOfCategory(cell, CellCategory.Number_Fractional),
            ProfilerFacetOptions.NumberCategory.PositiveOrZero => IsOfCategory(cell, CellCategory.Number_PositiveOrZero),
            ProfilerFacetOptions.NumberCategory.Negative => IsOfCategory(cell, CellCategory.Number_Negative),
            ProfilerFacetOptions.NumberCategory.Date => IsOfCategory(cell, CellCategory.Number_DateWithoutTime),
            ProfilerFacetOptions.NumberCategory.DateWithTime => IsOfCategory(cell, CellCategory.Number_DateWithTime),
            _ => false,
        };
    }

    /// <summary>
    /// Dates are day numbers: a whole number is a date without time, a fractional one a date with time.
    /// </summary>
    private static bool IsOfCategory(Cell cell, CellCategory category)
    {
        var text = (cell as Cell.Text)?.Item;
        var number = (cell as Cell.Number)?.Item;
        return category switch
        {
            CellCategory.Null => cell.IsNothing,
            CellCategory.Error => cell.IsError,
            CellCategory.Bool => cell.IsBoolean,
            CellCategory.Text_All => text != null,
            CellCategory.Text_Empty => text?.Length == 0,
            CellCategory.Text_NonEmpty => text?.Length > 0,
            CellCategory.Number_All => number != null,
            CellCategory.Number_Integer or CellCategory.Number_DateWithoutTime => number % 1 == 0,
            CellCategory.Number_Fractional or CellCategory.Number_DateWithTime => number is decimal n && n % 1 != 0,
            CellCategory.Number_PositiveOrZero => number >= 0,
            CellCategory.Number_Negative => number < 0,
            _ => false,
        };
    }

    public FacetSavedStateBase SaveState(bool withData)
    {
        var state = new ProfilerSavedState { FieldName = UsedFields.ReferencedField.Name };
        if (withData)
        {
            state.State = new ProfilerSavedState.SelectionState { Options = model };
        }
        return state;
    }
}
