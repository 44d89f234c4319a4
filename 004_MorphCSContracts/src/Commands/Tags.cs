namespace Morph.CSContracts.Commands
{
    /// <summary>
    /// Element and attribute names of the OneDrive and server upload commands' settings: the held property's
    /// name in lower case, as the built OneDrive commands write theirs ("remotefolderpath", "fileexistsoption").
    /// </summary>
    internal static class Tags
    {
        public const string CopyFolderExistsOption = "copyfolderexistsoption";
        public const string DestinationFolderPath = "destinationpath";
        public const string FileExistsOption = "fileexistsoption";
        public const string FileNotFoundOption = "filenotfoundoption";
        public const string FinalFile = "serverfolderpath";
        public const string FolderExistsOption = "folderexistsoption";
        public const string FolderName = "foldername";
        public const string FolderNotFoundOption = "foldernotfoundoption";
        public const string LocalFile = "localfilepath";
        public const string LocalFolder = "localfolderpath";
        public const string ParentFolderPath = "parentfolderpath";
        public const string RemoteFile = "remotefilepath";
        public const string RemoteFolder = "remotefolderpath";
        public const string SourceFolderPath = "folderpath";
    }
}
