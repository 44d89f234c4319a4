namespace Morph.Server.Dto.V1.Querybooks
{
    /// <summary>
    /// A field for sorting Querybooks.
    /// </summary>
    public enum QuerybookSortFieldDto
    {
        /// <summary>
        /// Sort Querybooks by their name.
        /// </summary>
        Name = 0,

        /// <summary>
        /// Sort Querybooks by their connector's name.
        /// </summary>
        ConnectorName = 1,

        /// <summary>
        /// Sort Querybooks by their number of queries.
        /// </summary>
        QueryCount = 2,

        /// <summary>
        /// Sort Querybooks by their latest update.
        /// </summary>
        UpdatedUtc = 3
    }
}
