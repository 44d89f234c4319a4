/*
 * Catalog result holding just a type code string, empty by default, beyond its base members.
 */
namespace Morph.CSContracts.Catalog.Results
{
    public class UnknownCatalogResult : CatalogResultBase
    {
        private string typeCode = string.Empty;

        public UnknownCatalogResult()
        {
        }

        public string TypeCode { get => typeCode; set => typeCode = value; }
    }
}
