namespace Morph.Server.Dto.V1.Journal
{
    /// <summary>
    /// Numbers are the wire form; keep them stable.
    /// </summary>
    public enum JournalTargetDto
    {
        Internal = 0,
        External = 1,

        /// <summary>The journal database of the server itself, as the journal configuration controller names it.</summary>
        internalDb = Internal,

        /// <summary>An external journal database reached through ODBC, as the journal configuration controller names it.</summary>
        odbc = External
    }
}
