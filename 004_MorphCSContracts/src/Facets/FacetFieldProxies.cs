namespace Morph.CSContracts.Facets
{
    using System.Collections.Generic;

    /// <summary>
    /// The field proxies of a set of facets, with their memory cache.
    /// </summary>
    internal sealed class FacetFieldProxies
    {
        private IFacetMemoryCache memoryCache;

        /// <summary>
        /// Lock object for the proxy list, which may be used from more than one thread.
        /// </summary>
        private object syncRoot = new object();

        private List<IFacetFieldProxy> proxies = new List<IFacetFieldProxy>();

        public FacetFieldProxies(IFacetMemoryCache memoryCache)
        {
            this.memoryCache = memoryCache;
        }

        /// <summary>
        /// Uses the given list itself rather than a copy, so later changes to it show up here.
        /// </summary>
        public FacetFieldProxies(IFacetMemoryCache memoryCache, List<IFacetFieldProxy> proxies)
        {
            this.memoryCache = memoryCache;
            this.proxies = proxies;
        }
    }
}
