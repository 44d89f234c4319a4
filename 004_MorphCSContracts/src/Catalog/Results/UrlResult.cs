/*
 * Catalog result whose value is a single static URL string, initialized to empty rather than null.
 */
namespace Morph.CSContracts.Catalog.Results
{
    [System.ComponentModel.Description("The result is a static URL.")]
    public class UrlResult : CatalogResultBase
    {
        private string url = string.Empty;

        public UrlResult()
        {
        }

        public string Url { get => url; set => url = value; }
    }
}
