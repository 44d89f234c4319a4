using System.Threading;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

/// <summary>
/// Core of the pattern (regular expression) facet over one field: the pattern, whether case is ignored, and
/// which rows are kept (all, matched, not matched, not text).
/// </summary>
public sealed class RegExFacet : IBasicFacet
{
    private RegExFacet(IFacetFieldProxy field)
    {
        UsedFields = field;
    }

    public IFacetFieldProxy UsedFields { get; }

    public Field[] UsedFieldArray => new[] { UsedFields.ReferencedField };

    public string Pattern { get; private set; } = string.Empty;

    public bool caseInsensitive { get; private set; }

    public RegexSelection Selection { get; private set; } = RegexSelection.All;

    public string getPattern() => Pattern;

    /// <summary>
    /// Builds the core with the saved pattern and case flag; the kept rows (Options) are taken only when
    /// restoreSelection is set, otherwise all rows are kept.
    /// </summary>
    internal static RegExFacet Create(IFacetFieldProxy field, RegexSavedState state, bool restoreSelection,
                                      CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var facet = new RegExFacet(field)
        {
            Pattern = state.Pattern ?? string.Empty,
            caseInsensitive = state.CaseInsensitive,
        };
        if (restoreSelection && state.State != null)
        {
            facet.Selection = state.State.Options;
        }
        return facet;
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
