namespace Morph.DataDrivers.FileTransfer;

/// <summary>
/// Resource strings of the file transfer handlers, read by name. The message texts are the marker made from
/// the resource name ("_" + name); no text is made up. The two values that are not texts but S3 protocol
/// values (the key path delimiter and the error code of a missing multipart upload) are those values.
/// </summary>
internal static class Strings
{
    internal const string S3_PathDelimiter = "/";
    internal const string S3_ErrorCode_NoSuchUpload = "NoSuchUpload";

    internal const string FileTransferHandler_CantGetIdentityFromAWS = "_FileTransferHandler_CantGetIdentityFromAWS";
    internal const string FileTransferHandler_DeleteEntireFolder_NoPermission = "_FileTransferHandler_DeleteEntireFolder_NoPermission";
    internal const string FileTransferHandler_DeleteFile_NoSuchFile = "_FileTransferHandler_DeleteFile_NoSuchFile";
    internal const string FileTransferHandler_DownloadEntity_LocalToServerPreventFromCopy = "_FileTransferHandler_DownloadEntity_LocalToServerPreventFromCopy";
    internal const string FileTransferHandler_DownloadFileFolder_NoPermissionToLocalPath = "_FileTransferHandler_DownloadFileFolder_NoPermissionToLocalPath";
    internal const string FileTransferHandler_Entity_CheckListPermissions = "_FileTransferHandler_Entity_CheckListPermissions";
    internal const string FileTransferHandler_Entity_DeleteEntire_NotFound = "_FileTransferHandler_Entity_DeleteEntire_NotFound";
    internal const string FileTransferHandler_Entity_DelimiterNotFound = "_FileTransferHandler_Entity_DelimiterNotFound";
    internal const string FileTransferHandler_Entity_DownloadEntireDelimiterNotFound = "_FileTransferHandler_Entity_DownloadEntireDelimiterNotFound";
    internal const string FileTransferHandler_Entity_ErrorLoadingList = "_FileTransferHandler_Entity_ErrorLoadingList";
    internal const string FileTransferHandler_Entity_NoPermission = "_FileTransferHandler_Entity_NoPermission";
    internal const string FileTransferHandler_Entity_NoPermission_AmazonS3 = "_FileTransferHandler_Entity_NoPermission_AmazonS3";
    internal const string FileTransferHandler_Entity_Unknown = "_FileTransferHandler_Entity_Unknown";
    internal const string FileTransferHandler_FileIsNotADatasource = "_FileTransferHandler_FileIsNotADatasource";
    internal const string FileTransferHandler_FilenameContainsUnacceptableCharacters = "_FileTransferHandler_FilenameContainsUnacceptableCharacters";
    internal const string FileTransferHandler_NoSuchFile = "_FileTransferHandler_NoSuchFile";
    internal const string FileTransferHandler_TryingToCheckIfExists_AmazonS3 = "_FileTransferHandler_TryingToCheckIfExists_AmazonS3";
    internal const string FileTransferHandler_UploadFile_NoPermission = "_FileTransferHandler_UploadFile_NoPermission";
    internal const string SessionPool_SessionRefreshRequested = "_SessionPool_SessionRefreshRequested";
    internal const string SessionPool_WrongCommandContextForHandlerError = "_SessionPool_WrongCommandContextForHandlerError";
}
