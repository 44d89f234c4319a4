namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Element names of the SharePoint commands' settings, each the name of the member it holds (as the built
    /// SharePoint commands write theirs, "RemoteFolderPath", "Columns").
    /// </summary>
    internal static class XmlElement
    {
        public const string FolderPath = "FolderPath";
        public const string NewName = "NewName";
        public const string FilePath = "FilePath";
        public const string RemoteFolderPath = "RemoteFolderPath";
        public const string Columns = "Columns";
    }

    /// <summary>
    /// Attribute names of the SharePoint commands' settings, each the name of the member it holds (as the built
    /// SharePoint commands write theirs, "FileNotFoundOption", "FileListColumnName").
    /// </summary>
    internal static class XmlAttribute
    {
        public const string DeleteMode = "DeleteMode";
        public const string FileExistsOption = "FileExistsOption";
        public const string FileListColumnName = "FileListColumnName";
        public const string FolderExistsOption = "FolderExistsOption";
        public const string FolderNotFoundOption = "FolderNotFoundOption";
        public const string UploadFolderExistsOption = "UploadFolderExistsOption";
        public const string rowIdsColumnName = "RowIdsColumnName";
    }
}
