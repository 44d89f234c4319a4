/*
 * Describes one meaning a catalog state can take, as a key, display name and color.
 */
namespace Morph.CSContracts.Catalog
{
    public class CatalogStateMeaning
    {
        public CatalogStateMeaning() { }

        public string Key { get; set; }
        public string DisplayName { get; set; }
        public string Color { get; set; }
    }
}
