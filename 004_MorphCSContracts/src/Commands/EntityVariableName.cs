namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Element and attribute names of the file commands' settings, each the name of the member it holds.
    /// </summary>
    internal static class EntityVariableName
    {
        public const string CleanSubfoldersOption = "CleanSubfoldersOption";
        public const string DestinationPath = "DestinationPath";
        public const string FileExistsOption = "FileExistsOption";
        public const string FileListColumnName = "FileListColumnName";
        public const string FileNotFoundOption = "FileNotFoundOption";
        public const string FilePath = "FilePath";
        public const string FolderExistsOption = "FolderExistsOption";
        public const string FolderName = "FolderName";
        public const string FolderNotExistsOption = "FolderNotExistsOption";
        public const string FolderPath = "FolderPath";
        public const string Mode = "Mode";
        public const string ParentFolderPath = "ParentFolderPath";
    }
}
