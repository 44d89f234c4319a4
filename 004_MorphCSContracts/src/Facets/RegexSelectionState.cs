/*
 * Holds a regex token selection for one facet field. The constructor stores the expression, the
 * inverse flag and the field proxy, sizes a 13-slot stats cache, and only then runs Select. The
 * other fields cache the selected and searchable token sets, the per-document matches, and the
 * applied and planned selections.
 */
using Morph.CSContracts.Util;
using Morph.DataServices.Aux;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

internal sealed partial class RegexSelectionState : FacetState
{
    private string _expression = string.Empty;
    private bool _inverse;
    private BitSet _initialSelectedTokens = null!;
    private BitSet? _initialSearchableTokens;
    private IFacetFieldProxy _fieldProxy;
    private DocMatches[] _docMatchesCache = null!;
    private int[] _matchesStatsCache;
    private RegexSelection? _cachePayloadApplied;
    private RegexSelection? _cachePayloadPlanned;

    /// <summary>
    ///     Expression is regex. All token matching expression (or inverse) will be selected.
    /// </summary>
    public RegexSelectionState(IFacetFieldProxy fieldProxy, string expression, bool inverse, CancellationToken token)
    {
        Expression = expression ?? string.Empty;
        Inverse = inverse;
        _fieldProxy = fieldProxy;
        _matchesStatsCache = new int[13];
        Select(expression, inverse, token);
    }

    /// <summary>
    /// Shared instance built over the missing-field proxy, with an empty non-inverted expression
    /// and no cancellation.
    /// </summary>
    public static RegexSelectionState Empty = new(NullFieldProxy.MissingField, string.Empty, false, default);
}
