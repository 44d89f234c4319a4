using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.Commands;
using Morph.Server.Sdk.Model.InternalModels;

namespace Morph.Server.Sdk.Client
{
    /// <summary>The calls a program makes on a server: status, sessions, and the files of a space.</summary>
    public interface IMorphServerApiClient : IDisposable
    {
        ClientConfiguration Config { get; }

        HttpSecurityState HttpSecurityState { get; }

        event EventHandler<FileTransferProgressEventArgs> OnDataDownloadProgress;

        event EventHandler<FileTransferProgressEventArgs> OnDataUploadProgress;

        Task<ServerStatus> GetServerStatusAsync(CancellationToken cancellationToken);

        Task<SpacesList> GetSpacesListAsync(CancellationToken cancellationToken);

        Task<SpacesList> GetSpacesAccessibleListAsync(ApiSession apiSession, CancellationToken cancellationToken);

        Task<SpaceStatus> GetSpaceStatusAsync(ApiSession apiSession, string spaceName, CancellationToken cancellationToken);

        Task<ApiSession> OpenSessionAsync(OpenSessionRequest openSessionRequest, CancellationToken cancellationToken);

        Task<LegacyApiSession> OpenLegacySessionAsync(OpenLegacySessionRequest openLegacySessionRequest, CancellationToken cancellationToken);

        Task<ApiSession> OpenAnonymousSessionAsync(CancellationToken cancellationToken);

        Task<AuthenticatedUser> GetCurrentAuthenticatedUserAsync(ApiSession apiSession, CancellationToken cancellationToken);

        Task<ApiSession> OpenSessionAsync(InternalIdP identityProvider, string userName, string password, CancellationToken cancellationToken);

        Task<ApiSession> OpenSessionAsync(AdSeamlessIdP identityProvider, bool keepSignedIn, CancellationToken cancellationToken);

        Task CloseSessionAsync(ApiSession apiSession, CancellationToken cancellationToken);

        Task<SpaceBrowsingInfo> SpaceBrowseAsync(ApiSession apiSession, string spaceName, string folderPath, CancellationToken cancellationToken);

        Task<SpaceFilesQuickSearchResponse> SpaceFilesQuickSearchAsync(ApiSession apiSession, string spaceName, SpaceFilesQuickSearchRequest request, CancellationToken cancellationToken, int offset = 0, int limit = 100);

        Task<bool> SpaceFileExistsAsync(ApiSession apiSession, string spaceName, string serverFilePath, CancellationToken cancellationToken);

        Task SpaceDeleteFileAsync(ApiSession apiSession, string spaceName, string serverFilePath, CancellationToken cancellationToken);

        Task SpaceRenameFileAsync(ApiSession apiSession, string spaceName, string folderPath, string oldFileName, string newFileName, CancellationToken cancellationToken);

        Task SpaceCreateFolderAsync(ApiSession apiSession, string spaceName, string parentFolderPath, string folderName, bool createIfDoesNotExist, CancellationToken cancellationToken);

        Task SpaceDeleteFolderAsync(ApiSession apiSession, string spaceName, string folderPath, bool deleteFilesInside, CancellationToken cancellationToken);

        Task SpaceRenameFolderAsync(ApiSession apiSession, string spaceName, string parentFolderPath, string oldFolderName, string newFolderName, bool replaceIfExists, CancellationToken cancellationToken);

        Task<ServerStreamingData> SpaceOpenStreamingDataAsync(ApiSession apiSession, string spaceName, string remoteFilePath, CancellationToken cancellationToken);

        Task SpaceUploadPushDataStreamAsync(ApiSession apiSession, string spaceName, SpaceUploadContiniousStreamRequest request, PushStreamCallback pushStreamCallback, CancellationToken cancellationToken);

        Task SpaceUploadDataStreamAsync(ApiSession apiSession, string spaceName, SpaceUploadDataStreamRequest spaceUploadFileRequest, CancellationToken cancellationToken);

        Task<ValidateTasksResult> ValidateTasksAsync(ApiSession apiSession, string spaceName, string projectPath, CancellationToken cancellationToken);

        Task<SpaceTasksList> SpaceTaskListTasksAsync(ApiSession apiSession, string spaceName, CancellationToken cancellationToken);

        Task<SpaceTask> GetTaskAsync(ApiSession apiSession, string spaceName, Guid taskId, CancellationToken cancellationToken);

        Task TaskChangeModeAsync(ApiSession apiSession, string spaceName, Guid taskId, TaskChangeModeRequest request, CancellationToken cancellationToken);

        Task<ComputationDetailedItem> StartTaskAsync(ApiSession apiSession, string spaceName, StartTaskRequest request, CancellationToken cancellationToken);

        Task<ComputationDetailedItem> GetComputationDetailsAsync(ApiSession apiSession, string spaceName, string computationId, CancellationToken cancellationToken);

        Task<WorkflowResultDetails> GetWorkflowResultDetailsAsync(ApiSession apiSession, string spaceName, string resultObtainingToken, CancellationToken cancellationToken);

        Task AcknowledgeWorkflowResultAsync(ApiSession apiSession, string spaceName, string resultObtainingToken, CancellationToken cancellationToken);

        Task CancelComputationAsync(ApiSession apiSession, string spaceName, string computationId, CancellationToken cancellationToken);
    }
}
