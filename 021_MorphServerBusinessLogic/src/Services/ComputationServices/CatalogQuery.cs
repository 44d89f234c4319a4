namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    /// <summary>
    /// A query a catalog computation runs with, in its raw XML form (it replaces the query the item stores).
    /// </summary>
    public sealed class CatalogQuery
    {
        public CatalogQuery(string rawQueryXml)
        {
            RawQueryXml = rawQueryXml;
        }

        public string RawQueryXml { get; }
    }
}
