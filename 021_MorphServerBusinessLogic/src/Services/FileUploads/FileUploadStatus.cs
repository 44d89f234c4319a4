namespace Morph.Server.BusinessLogic.Services.FileUploads;

/// <summary>
/// Represents the lifecycle state of a file upload context (content-entry "Upload" adapter).
/// Uploads progress through these states sequentially: Draft → Sealed → Quarantining → Verified → Transferring → ReadyTransferred.
/// Once an upload reaches ReadyTransferred state, it can no longer be modified or deleted.
/// </summary>
public enum FileUploadStatus
{
    /// <summary>
    /// The upload is in draft state, allowing files to be added, replaced, or removed freely.
    /// The upload folder is fully modifiable in this state.
    /// </summary>
    Draft,
    
    /// <summary>
    /// The upload has been finalized and sealed. No further modifications are allowed.
    /// The upload folder is locked and files should not be deleted or replaced.
    /// </summary>
    Sealed,
    
    /// <summary>
    /// The upload is currently being scanned/quarantined before verification.
    /// Files in the upload folder should not be modified during this phase.
    /// Once quarantine completes, the upload transitions to Verified or Failed state.
    /// </summary>
    Quarantining,
    
    /// <summary>
    /// The upload has passed quarantine verification and will have files transferred to 
    /// the final uploads folder in the space. The upload folder should not be modified during transfer.
    /// Once all files are transferred, the upload transitions to <see cref="ReadyTransferred"/> state
    /// and the per-upload folder becomes read-only.
    /// This ensures all files are guaranteed to exist in their final location before the upload is
    /// consumable by the compute layer via <see cref="Morph.Engine.UploadRunSessionContext"/>.
    /// </summary>
    Verified,

    /// <summary>
    /// The upload is actively transferring: files are being copied from the quarantine location
    /// to the final per-space uploads folder. However file-level statuses inside the upload context
    /// object are not marked as transferred yet. It prevents the upload folder from
    /// being modified or proclaimed as done until all files are moved.
    /// </summary>
    Transferring,
    
    /// <summary>
    /// All uploads from the quarantine has been successfully transferred to the final
    /// per-space uploads folder. The upload folder is now locked and read-only.
    /// Files should not be modified or deleted in this state.
    /// This is the terminal state for a successful upload.
    /// </summary>
    ReadyTransferred,
    
    /// <summary>
    /// The upload has failed. This can occur during quarantine (e.g., scanner failure or file detected as malicious),
    /// during transfer to the final folder, or for other reasons. The state will have a reason recorded in the FileUploadContext.
    /// Uploads in Failed state should typically be deleted.
    /// </summary>
    Failed
}
