using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.Uploads;

/// <summary>
/// Implements the "v2" Upload content-entry adapter: a folder on disk with <c>config.json</c> and the
/// consumer's files, manipulated through the space's IO facade with task-uploads-owner permissions.
/// Stateless — every call re-reads the upload's folder so all replicas see the same state.
/// </summary>
public interface ISpaceUploadsService
{
    /// <summary>
    /// Each call works on a folder with config.json plus the files, read fresh on every access.
    /// </summary>
    Task<Upload> CreateUploadAsync(IServerSpace space, CreateUploadRequest request, CancellationToken token);
    Task<Upload> GetUploadAsync(IServerSpace space, string uploadId, CancellationToken token);
    /// <summary>
    /// The boolean reports whether the upload was found and deleted.
    /// </summary>
    Task<bool>   DeleteUploadAsync(IServerSpace space, string uploadId, CancellationToken token);
    Task<Upload> FinalizeUploadAsync(IServerSpace space, string uploadId, CancellationToken token);
    /// <summary>
    /// Adding a file to a slot that already has one replaces it.
    /// </summary>
    Task<Upload> AddOrReplaceFileAsync(IServerSpace space, UploadAddFileRequest request, string originalFileName, CancellationToken token);
    Task<Upload> DeleteFileAsync(IServerSpace space, DeleteFileRequest request, CancellationToken token);
}
