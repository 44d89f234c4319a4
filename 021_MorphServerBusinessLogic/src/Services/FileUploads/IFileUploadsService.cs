using Morph.Engine;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

public interface IFileUploadsService
{
    /// <summary>
    /// Must run before the other members are used.
    /// </summary>
    void Initialize();
    
    //1: create the context
    Task<FileUploadContext> CreateUploadContext(UploadConsumerDefinition consumer, CancellationToken token);
    
    /// <summary>
    /// Synchronous lookup by context id.
    /// </summary>
    FileUploadContext GetUploadContext(string contextId);

    //2: uploading files
    IDisposable CreateExpirationLock(string contextId);
    /// <summary>
    /// The fileSize may be null when the length is unknown; the slotId picks the slot inside the
    /// context.
    /// </summary>
    Task<UploadedFile> UploadFileAsync(string contextId, string slotId, Stream stream, string originalFileName,
        string contentType, long? fileSize, CancellationToken token);
    Task<UploadRetrieval> GetUploadedFileAsync(string contextId, string fileId, InitiatorContext initiator, CancellationToken token);
    
    //deleting a file
    Task<bool> DeleteUploadedFileAsync(string contextId, string fileId, CancellationToken token);
    /// <summary>
    /// Deletes the whole upload context rather than a single file.
    /// </summary>
    Task<bool> DeleteUpload(string contextId, CancellationToken token);
    
    Task<FileUploadContext> SealUpload(string contextId, CancellationToken token);
    /// <summary>
    /// Used when a context finishes with no files at all, instead of quarantine and transfer.
    /// </summary>
    Task FinalizeEmptyUpload(string contextId, CancellationToken token);
    
    /// <summary>
    /// These two markers move the status to Quarantining and then Verified, following
    /// FileUploadStatus.
    /// </summary>
    void MarkUploadForQuarantine(string uploadId);
    void MarkUploadAsVerified(string uploadId);
    
    /// <summary>
    /// Locks the upload for transfer and returns the resulting upload folder path
    /// </summary>
    Task<UploadTransferTracker> LockUploadForTransfer(string uploadId, CancellationToken token);

    /// <summary>
    /// This call is used to either return transfer owner's ownership of the folder to nobody (succeeded is false) or
    /// finalize the folder (succeeded is true).
    /// </summary>
    void ReleaseUploadFromTransfer(string uploadId, bool succeeded);

    /// <summary>
    /// Records where a file landed; the upload stays Transferring until the folder is released.
    /// </summary>
    void MarkFileAsTransferred(string uploadId, string fileId, string resultingFilePath);
    /// <summary>
    /// Named Try because it may leave the upload's status as it is.
    /// </summary>
    void TryMarkUploadAsFailed(string uploadId, string reason);

    void SetResultingFolder(string uploadId, string targetUploadsFolder);
    
    /// <summary>
    /// The upload should be ReadyTransferred first, so every file already sits in its final folder.
    /// </summary>
    UploadRunSessionContext CreateUploadRunSessionContext(string uploadId);

}
