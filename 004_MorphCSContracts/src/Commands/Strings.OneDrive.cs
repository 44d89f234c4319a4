namespace Morph.CSContracts
{
    /// <summary>
    /// Texts of the OneDrive commands: property names for validation messages and the words of their
    /// descriptions and documentation.
    /// </summary>
    public static partial class Strings
    {
        // Property names
        public const string RemoteFilePath = "Remote file path";
        public const string RemoteFolderPath = "Remote folder path";
        public const string LocalFilePath = "Local folder path";
        public const string FolderPath = "Folder path";
        public const string FileListColumnName = "File list column";

        // Descriptions and documentation
        public const string OneDrive = " on OneDrive";
        public const string OneDriveRoot = " in the OneDrive root folder";
        public const string CopyFolder = "Copy folder ";
        public const string CreateFolder = "Create folder ";
        public const string DeleteFile = "Delete file ";
        public const string DeleteFiles = "Delete files listed in the column ";
        public const string DeleteFolder = "Delete folder ";
        public const string DownloadFile = "Download file ";
        public const string UnderNodeDocumentation = " under the folder ";
        public const string ToFolder = " to the folder ";
        public const string ToDataConnector = " in the data connector ";
        public const string FromDataConnector = " in the data connector ";
        public const string FromDataConnectorFolder = " If the file is not found: ";
        public const string FilesFromDataConnectorFolder = " If a file is not found: ";
        public const string PermissionToOverwrite = " If the destination folder exists: ";
        public const string IfFolderExists = "If the folder already exists: ";
        public const string IfFolderNotFound = "If the folder is not found: ";
        public const string BackSlashValue = "\\";
        public const string ForwardSlashValue = "/";
    }
}
