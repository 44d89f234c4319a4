namespace Morph.DataDrivers.Dropbox
{
    /// <summary>
    /// Parameter strings of the Dropbox driver, read by name (endpoints, JSON field names, tags, modes). Each is the
    /// marker made from its name ("_" + name); no value is made up.
    /// </summary>
    internal static class DropboxCommandParameterStrings
    {
        internal const string AddMode = "_AddMode";
        internal const string AllowOwnershipTransfer = "_AllowOwnershipTransfer";
        internal const string AllowSharedFolder = "_AllowSharedFolder";
        internal const string AutoRename = "_AutoRename";
        internal const string Close = "_Close";
        internal const string Commit = "_Commit";
        internal const string ContentTypeOctetStream = "_ContentTypeOctetStream";
        internal const string CopyFolderEndpoint = "_CopyFolderEndpoint";
        internal const string CreateFolderEndpoint = "_CreateFolderEndpoint";
        internal const string CursorField = "_CursorField";
        internal const string DeleteFileEndpoint = "_DeleteFileEndpoint";
        internal const string DownloadFileEndpoint = "_DownloadFileEndpoint";
        internal const string DropboxFileUploaDownloadEndpoint = "_DropboxFileUploaDownloadEndpoint";
        internal const string DropboxServiceBaseUri = "_DropboxServiceBaseUri";
        internal const string DropboxVersion_2 = "_DropboxVersion_2";
        internal const string EmailField = "_EmailField";
        internal const string FileTag = "_FileTag";
        internal const string FolderTag = "_FolderTag";
        internal const string FromPath = "_FromPath";
        internal const string HasMoreField = "_HasMoreField";
        internal const string IncludeDeleted = "_IncludeDeleted";
        internal const string IncludeHasExplicitSharedMembers = "_IncludeHasExplicitSharedMembers";
        internal const string IncludeMediaInfo = "_IncludeMediaInfo";
        internal const string IncludeMountedFolders = "_IncludeMountedFolders";
        internal const string ListFolderEndpoint = "_ListFolderEndpoint";
        internal const string ListFolderEndpointContinue = "_ListFolderEndpointContinue";
        internal const string ListFolderEndpointGetMetadata = "_ListFolderEndpointGetMetadata";
        internal const string Mode = "_Mode";
        internal const string Mute = "_Mute";
        internal const string Null = "_Null";
        internal const string NullArgument = "_NullArgument";
        internal const string Offset = "_Offset";
        internal const string OverwriteMode = "_OverwriteMode";
        internal const string PathField = "_PathField";
        internal const string Recursive = "_Recursive";
        internal const string RenameFolderEndpoint = "_RenameFolderEndpoint";
        internal const string SessionIdField = "_SessionIdField";
        internal const string SharedLink = "_SharedLink";
        internal const string StrictConflict = "_StrictConflict";
        internal const string TagField = "_TagField";
        internal const string ToPath = "_ToPath";
        internal const string UploadAppendEndpoint = "_UploadAppendEndpoint";
        internal const string UploadFinishEndpoint = "_UploadFinishEndpoint";
        internal const string UploadStartEndpoint = "_UploadStartEndpoint";
        internal const string UserCurrentAccount = "_UserCurrentAccount";
    }
}
