/*
 * Sort state for a facet field's tokens. Construction keeps the proxy and builds _order from the
 * used vocabulary size. Sorted tokens, ranks and counts start unset.
 */
namespace Morph.CSContracts.Facets.TimePeriodTree;

internal sealed class FacetSortIndex
{
    private IFacetFieldProxy _fieldProxy;
    private int[] _sortedTokens = null!;
    private int[] _tokenRanks = null!;
    private int[] _counts = null!;
    private int[] _order;
    private SortOrderWithNone _sortOrder;
    private FilterSortColumn _sortColumn;
    private string _filter = string.Empty;

    internal FacetSortIndex(IFacetFieldProxy fieldProxy, IFacetMemoryCache memoryCache)
    {
        _fieldProxy = fieldProxy;
        _order = FacetUtils.IndexArray(_fieldProxy.UsedVocabularySize, 0);
    }
}
