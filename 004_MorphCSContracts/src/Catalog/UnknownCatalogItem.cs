/*
 * Keeps catalog items whose result type is not recognised. The configuration stores the XML it was
 * given and writes it back as it was.
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Catalog
{
    public class UnknownCatalogItemConfiguration : CatalogItemConfiguration
    {
        private readonly XElement source;

        public UnknownCatalogItemConfiguration(XElement body)
        {
            source = body;         
        }

        /// <summary>
        /// Returns the stored element itself, not a copy.
        /// </summary>
        public override XElement Save() => source;
    }

    public class UnknownCatalogItem : CatalogItemBase
    {
        public string OriginalResultType { get; set; }
        public string WhyUnknown { get; set; }

        public UnknownCatalogItem() : base()
        {
        }
    }
}
