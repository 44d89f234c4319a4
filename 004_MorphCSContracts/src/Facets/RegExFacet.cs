using System.Text.RegularExpressions;
using System.Threading;
using Morph.DataServices.Aux;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

/// <summary>
/// Core of the pattern (regular expression) facet over one field: the pattern, whether case is ignored, and
/// which rows are kept (all, matched, not matched, not text). The pattern and selection set here are pending;
/// the applied ones filter the rows.
/// </summary>
public sealed class RegExFacet : IBasicFacet, IFacetRowFilter
{
    private const int NotText = 0, Matched = 1, NotMatched = 2;

    // per used vocabulary entry: NotText, Matched or NotMatched under the pending pattern
    private int[] classes;
    private (string Pattern, bool CaseInsensitive, RegexSelection Selection, int[] Classes) applied;

    private RegExFacet(IFacetFieldProxy field)
    {
        UsedFields = field;
        classes = Classify(string.Empty, false, CancellationToken.None);
        applied = (Pattern, caseInsensitive, Selection, classes);
    }

    /// <summary>
    /// The core of a view whose field is gone: invalid, over no field.
    /// </summary>
    public static RegExFacet EmptyFacet => new RegExFacet(new NullFieldProxy()) { invalid = true };

    public bool invalid { get; private set; }

    public IFacetFieldProxy UsedFields { get; }

    public Field[] UsedFieldArray => new[] { UsedFields.ReferencedField };

    public string Pattern { get; private set; } = string.Empty;

    public bool caseInsensitive { get; private set; }

    public RegexSelection Selection { get; private set; } = RegexSelection.All;

    public string getPattern() => Pattern;

    /// <summary>
    /// Builds the core with the saved pattern and case flag; the kept rows (Options) are taken only when
    /// restoreSelection is set, otherwise all rows are kept. The restored state is the applied one.
    /// </summary>
    internal static RegExFacet Create(IFacetFieldProxy field, RegexSavedState state, bool restoreSelection,
                                      CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var facet = new RegExFacet(field);
        facet.setPattern(state.Pattern ?? string.Empty, state.CaseInsensitive, cancellationToken);
        if (restoreSelection && state.State != null)
        {
            facet.Selection = state.State.Options;
        }
        facet.Commit();
        return facet;
    }

    public void setPattern(string pattern, bool caseInsensitive, CancellationToken cancellationToken)
    {
        classes = Classify(pattern ?? string.Empty, caseInsensitive, cancellationToken);
        Pattern = pattern ?? string.Empty;
        this.caseInsensitive = caseInsensitive;
    }

    public void setPattern(RegexSelection selection)
    {
        Selection = selection;
    }

    /// <summary>
    /// A pattern that does not parse matches nothing.
    /// </summary>
    private int[] Classify(string pattern, bool ignoreCase, CancellationToken cancellationToken)
    {
        Regex regex = null;
        try
        {
            regex = new Regex(pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }
        catch (System.ArgumentException)
        {
        }
        var result = new int[UsedFields.UsedVocabularySize];
        for (int i = 0; i < result.Length; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            result[i] = UsedFields.UsedVocabCellByIdx(i) is Cell.Text t
                ? (regex != null && regex.IsMatch(t.Item) ? Matched : NotMatched)
                : NotText;
        }
        return result;
    }

    private static bool Keeps(RegexSelection selection, int cls) => selection switch
    {
        RegexSelection.Matched => cls == Matched,
        RegexSelection.NotMatched => cls == NotMatched,
        RegexSelection.NotText => cls == NotText,
        _ => true,
    };

    public bool hasChanges() => (Pattern, caseInsensitive, Selection) != (applied.Pattern, applied.CaseInsensitive, applied.Selection);

    public bool hasSelection() => Selection != RegexSelection.All && Selection != RegexSelection.None;

    /// <summary>
    /// All and None keep every row.
    /// </summary>
    public bool affectsFilteredDataset() => applied.Selection != RegexSelection.All && applied.Selection != RegexSelection.None;

    public void reset()
    {
        Selection = RegexSelection.All;
    }

    public void revert()
    {
        (Pattern, caseInsensitive, Selection, classes) = applied;
    }

    /// <summary>
    /// The current (filtered) row counts under the pending pattern: not text, matched, not matched and all.
    /// </summary>
    public RegexFacetState getView()
    {
        var counts = new int[4];
        var current = UsedFields.CurrentCounts;
        for (int i = 0; i < classes.Length; i++)
        {
            counts[classes[i]] += current[i];
            counts[3] += current[i];
        }
        return new RegexFacetState(counts, Selection);
    }

    public RegexFacetState getModel() => getView();

    bool IFacetRowFilter.AffectsRows => affectsFilteredDataset();

    void IFacetRowFilter.Commit() => Commit();

    private void Commit() => applied = (Pattern, caseInsensitive, Selection, classes);

    BitSet IFacetRowFilter.AppliedVocabSelection()
    {
        var selection = new BitSet(applied.Classes.Length);
        for (int i = 0; i < applied.Classes.Length; i++)
        {
            selection.Set(i, Keeps(applied.Selection, applied.Classes[i]));
        }
        return selection;
    }

    public FacetSavedStateBase SaveState(bool withData)
    {
        var state = new RegexSavedState
        {
            FieldName = UsedFields.ReferencedField.Name,
            Pattern = Pattern,
            CaseInsensitive = caseInsensitive,
        };
        if (withData)
        {
            state.State = new RegexSavedState.SelectionState { Options = Selection };
        }
        return state;
    }
}
