namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Extra data attached to a result.
    /// </summary>
    public sealed class ResultMetadata
    {
        /// <summary>
        /// Null when the result has no child result.
        /// </summary>
        public string? ChildResultId { get; set; }

        /// <summary>
        /// The type of the catalog item the result was computed for (SetResultMetadata), by its name; null when not set.
        /// </summary>
        public string? CatalogEntityType { get; set; }

        public ResultMetadata()
        { }
    }
}
