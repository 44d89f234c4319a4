using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

/// <summary>
/// The list face of the built facet views (the values facet and the derived cell facets): the values of a
/// column with their counts, listed in the order the user sorted them and cut to those that hold the search
/// string, and the selection made on the listed rows. VocabularyFacetView.cs is the list view of another version.
/// </summary>
public abstract class VocabularyFacetView : ListBasedFacetView
{
    private int[] ordering;
    private string searchString = string.Empty;
    private (SortOrderWithNone, FilterSortColumn) sortSetting;

    /// <summary>
    /// Number of the facet's values, before the search string cuts them.
    /// </summary>
    protected abstract int ValueCount { get; }

    /// <summary>
    /// The line of the facet's value of that index (its cell, counts and whether it is selected).
    /// </summary>
    protected abstract FacetViewLine ValueLine(int valueIdx);

    protected abstract void SelectValue(int valueIdx, bool selected);

    /// <summary>
    /// Called before the values are listed anew (after a sort or search change).
    /// </summary>
    protected virtual void RefreshValues()
    {
    }

    public abstract bool HasChanges { get; }

    /// <summary>
    /// The sort order and column the list is shown in.
    /// </summary>
    protected virtual (SortOrderWithNone, FilterSortColumn) SortSetting
    {
        get => sortSetting;
        set => sortSetting = value;
    }

    /// <summary>
    /// Whether every value of the column stands in one row only.
    /// </summary>
    public bool IsUnique => Enumerable.Range(0, ValueCount).All(i => ValueLine(i).TotalCount <= 1);

    public string SearchString => searchString;

    public override int Length => Ordering().Length;

    public override int UnfilteredLength => ValueCount;

    /// <summary>
    /// The value indexes of the listed rows: those whose text holds the search string, in the sort order.
    /// </summary>
    private int[] Ordering()
    {
        if (ordering != null)
        {
            return ordering;
        }
        RefreshValues();
        var idx = Enumerable.Range(0, ValueCount);
        if (!string.IsNullOrEmpty(searchString))
        {
            idx = idx.Where(i => (ValueLine(i).Value?.ToString() ?? string.Empty).IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0);
        }
        var (order, column) = SortSetting;
        if (order != SortOrderWithNone.None && column != FilterSortColumn.None)
        {
            Func<int, IComparable> key = column == FilterSortColumn.Count ? i => ValueLine(i).Count : i => ValueLine(i).Value;
            idx = order == SortOrderWithNone.Descending ? idx.OrderByDescending(key) : idx.OrderBy(key);
        }
        ordering = idx.ToArray();
        return ordering;
    }

    protected override void __ensure_initialized() => Ordering();

    public override FacetViewLine GetLine(int idx)
    {
        var rows = Ordering();
        // A row past the end of the list yields a default line.
        return idx >= 0 && idx < rows.Length ? ValueLine(rows[idx]) : default;
    }

    public override BasicFacetState FetchState()
    {
        var (order, column) = SortSetting;
        return new BasicFacetState
        {
            Length = Length,
            UnfilteredLength = UnfilteredLength,
            AppliedSelectedCount = GetAppliedSelectedCells().Length,
            SortOrder = order,
            SortMode = column,
            Changed = HasChanges,
            AllValuesUnique = IsUnique,
        };
    }

    /// <summary>
    /// Rows are rows of the list as shown (sorted and searched).
    /// </summary>
    public override void Select(SelectOperation op)
    {
        var rows = Ordering();
        switch (op)
        {
            case SelectOperation.Reset:
                ResetImpl();
                break;
            case SelectOperation.SingleRow single:
                SelectRow(rows, single.Row, single.Selected);
                break;
            case SelectOperation.ManyRows many:
                foreach (var row in many.RowNumbers)
                {
                    SelectRow(rows, row, true);
                }
                break;
            case SelectOperation.ByVocabIndex byVocab:
                SelectValue(byVocab.VocabIndex, byVocab.Selected);
                break;
            case SelectOperation.All:
                SelectWhere(rows, 0, rows.Length, _ => true);
                break;
            case SelectOperation.None:
                foreach (var valueIdx in rows)
                {
                    SelectValue(valueIdx, false);
                }
                break;
            // Possible: the values that stand in the filtered dataset; excluded: those the other filters leave out.
            case SelectOperation.Possible:
                SelectWhere(rows, 0, rows.Length, line => line.Count > 0);
                break;
            case SelectOperation.Excluded:
                SelectWhere(rows, 0, rows.Length, line => line.Count == 0);
                break;
            case SelectOperation.PossibleAbove above:
                SelectWhere(rows, 0, Math.Min(above.Row, rows.Length), line => line.Count > 0);
                break;
            case SelectOperation.PossibleBelow below:
                SelectWhere(rows, Math.Max(below.Row + 1, 0), rows.Length, line => line.Count > 0);
                break;
            default:
                throw new NotSupportedException(op?.GetType().Name);
        }
    }

    private void SelectRow(int[] rows, int row, bool selected)
    {
        if (row >= 0 && row < rows.Length)
        {
            SelectValue(rows[row], selected);
        }
    }

    private void SelectWhere(int[] rows, int from, int to, Func<FacetViewLine, bool> which)
    {
        for (int row = from; row < to; row++)
        {
            if (which(ValueLine(rows[row])))
            {
                SelectValue(rows[row], true);
            }
        }
    }

    public override Task Sort(FilterSortColumn sortMode, SortOrderWithNone order, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        SortSetting = (order, sortMode);
        ordering = null;
        return Task.CompletedTask;
    }

    public Task SetSearchString(string str, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        searchString = str ?? string.Empty;
        ordering = null;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The values are listed anew at the next read (another mode, other thresholds, a restored facet).
    /// </summary>
    protected void InvalidateList() => ordering = null;
}
