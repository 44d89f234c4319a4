/// <summary>
/// Shared texts of the desktop's root classes: the log message templates of the object edit dialogs (the same
/// "{type} {name}" form the embedded connectors list logs with) and the file extensions they build paths with.
/// </summary>
internal static class Const
{
    public const string AddedObject = "Added: {type} {name}";

    public const string UpdatedObject = "Updated: {type} {name}";

    /// <summary>The filter the server file browser gets by resource name (FileBrowserLauncher passes its name).</summary>
    public const string QueryFilesFilterResource = nameof(QueryFilesFilterResource);

    /// <summary>The output file extensions (the report's PDF export).</summary>
    internal static class OData
    {
        public const string PdfDotExt = ".pdf";
    }
}
