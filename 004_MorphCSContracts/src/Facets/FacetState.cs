namespace Morph.CSContracts.Facets;

/// <summary>
/// The live state of one facet over a field, as the dataset facet service holds it and a facet view
/// shows it.
/// </summary>
public abstract class FacetState
{
    /// <summary>
    /// The memory cache the facet's buffers come from.
    /// </summary>
    protected IFacetMemoryCache MemoryCache { get; private set; }

    protected void SetMemoryCache(IFacetMemoryCache memoryCache) => MemoryCache = memoryCache;
}
