namespace Morph.Server.Dto.V1.Journal
{
    /// <summary>
    /// Numbers are the wire form; keep them stable.
    /// </summary>
    public enum JournalTargetDto
    {
        Internal = 0,
        External = 1
    }
}
