namespace Morph.Server.BusinessLogic.Services.FileUploads;

public interface IUploadsQuarantineService
{
    /// <summary>
    /// Scans a single file of an upload, as opposed to the whole upload.
    /// </summary>
    Task<QuarantineResult> QuarantineFileAsync(string uploadId, string fileId, CancellationToken cancellationToken);

    Task<QuarantineResult> QuarantineUploadAsync(UploadFlowTask upload);

    /// <summary>
    /// Initializes the quarantine service and initializes quarantine scanners
    /// </summary>
    void Initialize();
}
