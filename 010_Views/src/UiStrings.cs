/// <summary>
/// Texts of the action container's enable button (a resource class the tree does not hold; each text is read off its
/// name).
/// </summary>
internal static class UiStrings
{
    public const string ActionEnabledText = "Enable action";
    public const string ActionSkippedText = "Action skipped";

    // The file splitter editor's open-button tip, field names in its checks and its column-list messages.
    public const string FileExplorer = "File Explorer";
    public const string SkipRows = "Skip rows";
    public const string ChunkSize = "Chunk size";
    public const string ColumnName = "Column name";
    public const string InvalidValues = "Invalid values";
    public const string ColumnsNotFound = "Columns not found";
    public const string ColumnRetrievalErrorMessageFormat = "Column retrieval error: {0}";
}
