/*
 * Declares a catalog item type that adds no members to its base.
 */
namespace Morph.CSContracts.Catalog
{
    public class CatalogDirectory : CatalogItemBase
    {
        /// <summary>
        /// Runs only the base class's parameterless constructor.
        /// </summary>
        public CatalogDirectory()
        {
        }
    }
}
