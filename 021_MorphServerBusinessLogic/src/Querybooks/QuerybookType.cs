namespace Morph.Server.BusinessLogic.Querybooks
{
    /// <summary>
    /// The kind of a querybook; it decides which fields the querybook holds. Stored by name.
    /// </summary>
    public enum QuerybookType
    {
        Sql = 0
    }
}
