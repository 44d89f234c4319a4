using System.Buffers;
using System.Runtime.InteropServices;
using Morph.DataServices.Aux;

namespace Morph.CSContracts.Facets.TimePeriodTree;

internal sealed class PeriodTreeFacet : FacetState
{
    protected IFacetFieldProxy fieldProxy;
    private PeriodTreeNodes _nodes;
    private FacetSortIndex _sortIndex;
    protected BitSet selectedTokens = null!;
    internal (SortOrderWithNone, FilterSortColumn)? appliedSort;

    /// <summary>
    /// The memory cache is set before the sort index is built. Nodes and index are sized from the
    /// field's used vocabulary size.
    /// </summary>
    internal PeriodTreeFacet(IFacetFieldProxy fieldProxy, IFacetMemoryCache memoryCache)
    {
        SetMemoryCache(memoryCache);
        this.fieldProxy = fieldProxy;
        _nodes = new PeriodTreeNodes(fieldProxy.UsedVocabularySize);
        _sortIndex = new FacetSortIndex(fieldProxy, memoryCache);
    }

    /// <summary>
    /// Shared instance for a missing field that uses no memory cache. The field is public and
    /// static, so it can be reassigned.
    /// </summary>
    public static PeriodTreeFacet Empty = new(NullFieldProxy.MissingField, NoMemoryCache.Instance);

    // ReSharper disable InconsistentNaming
#pragma warning disable 169
    [StructLayout(LayoutKind.Auto)]
    private struct OneOfToken_ParametersContainer
    {
        /// <summary>
        /// Set together with token and addons so they can be passed as one value.
        /// </summary>
        public PeriodTreeFacet that;
        public string token;

        /// <summary>
        ///     Content that must be written back into tree 'as is'.
        ///     <br />
        ///     For Slovakian 'januára' — 'Tikania januára' format, it would contain ' januára'.
        /// </summary>
        public string addons;
    }
#pragma warning restore 169
    // ReSharper restore InconsistentNaming
}
