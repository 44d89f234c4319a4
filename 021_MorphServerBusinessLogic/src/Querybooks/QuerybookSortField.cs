namespace Morph.Server.BusinessLogic.Querybooks
{
    /// <summary>
    /// A field querybook lists are sorted by.
    /// </summary>
    public enum QuerybookSortField
    {
        Name = 0,
        ConnectorName = 1,
        QueryCount = 2,
        UpdatedUtc = 3
    }
}
