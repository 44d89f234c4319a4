/*
 * Collection of CatalogParameter items built on CallParameterCollectionBase, specialized only by
 * an element name from a dw.alr call and a Clone that returns the concrete collection type.
 */
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    public class CatalogParameterCollection : CallParameterCollectionBase<CatalogParameter>
    {
        public CatalogParameterCollection() {}

        public CatalogParameterCollection(IEnumerable<CatalogParameter> items) : base(items) {}

        protected override string ElementName => dw.alr(14769753);

        public CatalogParameterCollection Clone()
        {
            return this.Clone<CatalogParameterCollection>();
        }
    }
}
