using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

public interface IUploadOrchestrator
{
    void Initialize();
    Task ShutdownAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Checked before StartUploadFlow or MaybeFinalizeEmptyUpload is called for a computation.
    /// </summary>
    Task<bool> ShouldInvokeUploadFlow(Computation computation);


    Task StartUploadFlow(Computation computation);
    /// <summary>
    /// Finalizes only when the computation's upload turns out to be empty.
    /// </summary>
    Task MaybeFinalizeEmptyUpload(Computation computation);

    /// <summary>
    /// Cancels the upload identified by the task running the specified computation
    /// if it is currently in progress (i.e. actively being uploaded). <br />
    /// Returns <c>true</c> if the upload was successfully cancelled, <c>false</c> if the upload
    /// could not be found or was not in an actively uploading state.
    /// </summary>
    /// <param name="computationId">GUID of the computation whose task's upload should be cancelled.</param>
    bool CancelUpload(string computationId);
}
