namespace Morph.Server.BusinessLogic.Catalog
{
    /// <summary>
    /// This structure defines the context of the search: whether it's Freetext or PropertyIncludes or PropertyEquals
    /// </summary>
    public class CatalogSearchToken
    {
        /// <summary>
        /// The token kind
        /// </summary>
        public CatalogSearchTokenKind TokenKind { get; set; }

        /// <summary>
        /// The context of the token (i.e. the property name that is being matched)
        /// </summary>
        public string? Context { get; set; }

        
        /// <summary>
        /// The query to find
        /// </summary>
        public string? Needle { get; set; }
    }
    
    /// <summary>
    /// Define the kind of search that should be run.
    /// </summary>
    public enum CatalogSearchTokenKind
    {
        /// <summary>
        /// this is a freetext search of the entire catalog.
        /// </summary>
        Freetext,
        
        /// <summary>
        /// This is a search of a given property of an item that includes the query
        /// </summary>
        PropertyIncludes,
        
        /// <summary>
        /// this is a search of a given property of an item that equals the query
        /// </summary>
        PropertyEquals
    }
}
