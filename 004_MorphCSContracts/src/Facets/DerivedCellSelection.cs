using System;
using System.Collections.Generic;
using System.Linq;
using Morph.DataServices.Aux;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

/// <summary>
/// The selection of a facet whose values are derived from the field's cells (a text length, a time period, a
/// thresholds zone): the derived values selected (pending, and applied), their lines counted over the field's
/// used vocabulary, and the vocabulary entries the applied ones keep. Nothing applied keeps every row.
/// </summary>
internal sealed class DerivedCellSelection
{
    private readonly IFacetFieldProxy field;
    private Cell[] derived;

    public DerivedCellSelection(IFacetFieldProxy field, Func<Cell, Cell> derive, IEnumerable<Cell> selected)
    {
        this.field = field;
        Derive(derive);
        Pending = new HashSet<Cell>(selected ?? Array.Empty<Cell>(), CellEqualityComparer.Instance);
        Applied = new HashSet<Cell>(Pending, CellEqualityComparer.Instance);
    }

    public HashSet<Cell> Pending { get; private set; }

    public HashSet<Cell> Applied { get; private set; }

    public bool Changed => !Pending.SetEquals(Applied);

    /// <summary>
    /// Derives the value of every used vocabulary entry anew (another mode, other thresholds).
    /// </summary>
    public void Derive(Func<Cell, Cell> derive)
    {
        derived = Enumerable.Range(0, field.UsedVocabularySize).Select(i => derive(field.UsedVocabCellByIdx(i))).ToArray();
    }

    public void Select(Cell value, bool selected)
    {
        if (selected) Pending.Add(value); else Pending.Remove(value);
    }

    public void Commit() => Applied = new HashSet<Cell>(Pending, CellEqualityComparer.Instance);

    public void Reset() => Pending.Clear();

    public void Revert() => Pending = new HashSet<Cell>(Applied, CellEqualityComparer.Instance);

    public BitSet AppliedVocabSelection()
    {
        var selection = new BitSet(derived.Length);
        for (int i = 0; i < derived.Length; i++)
        {
            selection.Set(i, Applied.Contains(derived[i]));
        }
        return selection;
    }

    /// <summary>
    /// One line per derived value, in value order: its rows in the filtered dataset and in all of it.
    /// </summary>
    public FacetViewLine[] GetLines()
    {
        var current = field.CurrentCounts;
        var total = field.TotalCounts;
        var lines = new Dictionary<Cell, FacetViewLine>(CellEqualityComparer.Instance);
        for (int i = 0; i < derived.Length; i++)
        {
            lines.TryGetValue(derived[i], out var line);
            lines[derived[i]] = new FacetViewLine(derived[i], line.Count + current[i], line.TotalCount + total[i], Pending.Contains(derived[i]));
        }
        return lines.Values.OrderBy(l => l.Value).ToArray();
    }
}
