namespace Morph.CSContracts.Facets
{
    using System.Collections.Generic;
    using Morph.FSContracts;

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

        /// <summary>
        /// The proxy of the dataset's field of that name, made once per field and shared by every facet over it;
        /// null when the dataset has no such field.
        /// </summary>
        public IFacetFieldProxy getFieldProxy(Dataset dataset, string name)
        {
            var found = dataset.FindField(name);
            if (found == null) return null;
            var field = found.Value;
            lock (syncRoot)
            {
                var proxy = proxies.Find(p => ReferenceEquals(p.ReferencedField, field));
                if (proxy == null)
                {
                    proxy = FacetUtils.CreateProxyForField(field, memoryCache);
                    proxies.Add(proxy);
                }
                return proxy;
            }
        }

        /// <summary>
        /// The proxies made so far.
        /// </summary>
        public IFacetFieldProxy[] GetProxies()
        {
            lock (syncRoot) return proxies.ToArray();
        }
    }
}
