namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML names and texts of the Google Drive commands. XML names (the ...ElementText, ...OptionText,
    /// RemoteFolderPathText, ColumnWithPathsAttributeText and ...XmlTag... members) are the names of the
    /// members they hold, as the built Google Drive commands write theirs ("FolderPath", "FolderExistsOption").
    /// The prefix and wrap passed with paths (the Template...Path members, FolderPathDescriptionText) are empty,
    /// so a path shows as it is written (NotSpecifiedText, QuoteText and DotText stand in
    /// Resources.ImportEntityCommands.cs).
    /// </summary>
    public static partial class Resources
    {
        public const string FolderPathElementText = "FolderPath";
        public const string NewNameElementText = "NewName";
        public const string LocalFilePathElementText = "LocalFilePath";
        public const string LocalFolderPathElementText = "LocalFolderPath";
        public const string RemoteFolderPathText = "RemoteFolderPath";
        public const string FileExistsOptionText = "FileExistsOption";
        public const string FolderExistsOptionText = "FolderExistsOption";
        public const string FolderNotFoundOptionText = "FolderNotFoundOption";
        public const string UploadFolderExistsOptionText = "UploadFolderExistsOption";
        public const string ColumnWithPathsAttributeText = "FileListColumnName";

        public const string FolderPathText = "Folder path";
        public const string NewNameText = "New name";
        public const string LocalFilePathText = "Local file path";
        public const string LocalFolderPathText = "Local folder path";
        public const string ColumnWithPathsPropertyText = "Column with file paths";
        public const string RenameFolderText = "Rename folder ";
        public const string UploadFileText = "Upload file ";
        public const string UploadFilesText = "Upload files listed in column ";
        public const string UploadFolderText = "Upload folder ";
        public const string UploadFileParagraphText = "Upload local file ";
        public const string UploadFolderParagraphText = "Upload local folder ";
        public const string NewNameParameterText = " to the new name ";
        public const string IfFolderAlreadyExistsText = " If the folder already exists: ";
        public const string IfFolderDoesNotExistText = " If the folder does not exist: ";
        public const string ToRootFolderOnTheGoogleDrive = " to the root folder of the Google Drive";
        public const string ToFolderPathText = " to the folder ";
        public const string CaseSensitiveRootDirectory = "root";
        public const string NoPathSpecifiedText = "";
        public const string FolderPathDescriptionText = "";

        /// <summary>
        /// Texts and XML names of the Google Drive delete, download and list commands.
        /// </summary>
        public static class StringResources
        {
            public const string GoogleDriveCommandXmlTagRemoteFolderPath = "FolderPath";
            public const string GoogleDrivdeDownloadFolderXmlTagRemoteFolderPath = "RemoteFolderPath";
            public const string GoogleDrivdeListFilesXmlTagColumns = "Columns";
            public const string GoogleDriveDeleteFileXmlTagFileNotFoundOption = "FileNotFoundOption";
            public const string GoogleDriveDeleteFileXmlTagRemoteFilePath = "RemoteFilePath";
            public const string GoogleDriveDeleteFilesXmlTagFileListColumnName = "FileListColumnName";
            public const string GoogleDriveDeleteFolderXmlTagFolderNotFoundOption = "FolderNotFoundOption";
            public const string GoogleDriveDownloadFileXmlTagFileExistsOption = "FileExistsOption";
            public const string GoogleDriveDownloadFileXmlTagLocalFolderPath = "LocalFolderPath";
            public const string GoogleDriveDownloadFolderXmlTagDownloadFolderExistsOption = "DownloadFolderExistsOption";

            public const string GoogleDriveCommandTemplateRemoteFilePath = "";
            public const string GoogleDriveCommandTemplateRemoteFilePathPrefix = "";
            public const string GoogleDriveCommandTemplateRemoteFolderPath = "";
            public const string GoogleDriveCommandTemplateFileNotFoundOption = " If the file does not exist, ";
            public const string GoogleDriveDeleteFilesTemplateFileNotFoundOption = " If a file does not exist, ";
            public const string GoogleDriveDeleteFolderTemplateFolderNotFoundOption = " If the folder does not exist, ";

            public const string FileListColumnName = "File list column";
            public const string GoogleDriveCommandFtpLocalFolderPath = "Local folder path";
            public const string GoogleDriveDeleteFileRemoteFilePath = "Remote file path";
            public const string GoogleDriveDeleteFolderFolderPath = "Folder path";
            public const string ProjectDownloadFilesSourceFolder_Limited = "Source folder";
            public const string ProjectListFilesColumns = "No columns selected";
            public const string GoogleDriveListFilesDriveFieldsNotSupported = "The selected columns are not supported by Google Drive";

            public const string GoogleDriveDeleteFileDescription = "Delete file ";
            public const string GoogleDriveDeleteFilesDescription = "Delete files listed in column ";
            public const string GoogleDriveDeleteFolderDescription = "Delete folder ";
            public const string GoogleDriveDownloadFileDescription = "Download file ";
            public const string GoogleDriveDownloadFilesDescription = "Download files listed in column ";
            public const string GoogleDriveDownloadFolderDescription = "Download folder ";
            public const string GoogleDriveListFilesDescription = "List files in ";
            public const string GoogleDriveListFolderDescription = "List folders in ";
            public const string GoogleDriveDownloadFileText = " to the local folder ";
            public const string GoogleDriveDownloadFolderDocumentationDescriptionRoot = "Download the root folder of the Google Drive";
            public const string GoogleDriveListFolderDocumentationRoot = "List the folders in the root folder of the Google Drive.";
            public const string GoogleDriveListFolderDocumentationRemoteFolderPath = "List the folders in ";
            public const string FTPListFileRootFolderDocumentation = "List the files in the root folder.";
            public const string FTPListFilesDocumentationColumns = "The result includes the following columns:";
            public const string FTPListFilesFolderNameDocumentation = " The result includes the folder names.";
            public const string FTPListFilesFolderNameWithPathDocumentation = " The result includes the folder names with their full paths.";
            public const string DotMarkSentence = ".";
        }
    }
}
