namespace Morph.CSContracts
{
    /// <summary>
    /// Texts of the file transfer and server upload commands: property names for validation messages, the labels put before
    /// paths in descriptions and documentation. FolderName and ParentFolderPath are also the SFTP create-folder
    /// command's element names.
    /// </summary>
    public static partial class Strings
    {
        public const string Source = "Source";
        public const string Target = "Target";
        public const string File = "file ";
        public const string Folder = "folder ";
        public const string Path = "path ";
        public const string SubFolders = "folder ";
        public const string FolderToDelete = "Folder to delete";
        public const string FolderName = "FolderName";
        public const string ParentFolderPath = "ParentFolderPath";
        public const string From = "from ";
        public const string On = "on ";
        public const string MorphIntegrationServer = "server";

        // The server upload command
        public const string LocalAndFinalAreEqual = "Local file";
        public const string PathProperty = "Server folder";
        public const string UploadFile = "Upload file ";
        public const string ToServerFolder = " to the server folder of ";
        public const string UploadFileDocumentation = "Upload local file ";
        public const string ToServerRootFolder = " to the server root folder";
        public const string ToServerFolderDocumentation = " to the server folder ";
        public const string Empty = "";
        public const string TerminatingDot = ".";
    }
}
