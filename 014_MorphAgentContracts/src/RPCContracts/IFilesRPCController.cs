/*
 * Declares the gRPC contract, built with protobuf-net.Grpc code-first attributes, through which a
 * caller asks the implementing process to read, inspect, create, move, delete, audit and search
 * files and directories, and to evaluate path operations. Each operation takes one request DTO
 * plus an optional CallContext, and answers with either one response DTO or a bare Task. Paths,
 * drives and handles in these calls are resolved by whatever implements the service. Reading goes
 * through a handle that OpenRead produces and CloseFile accepts.
 */
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.DatasetExchange;
using Morph.AgentContracts.RPCModels.Files;
using Morph.AgentContracts.RPCModels.FilesSearch;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Morph.AgentContracts.RPCContracts
{
    // Actions defined by the system, that moves files and directories around
    // e.g.: Runtime engine that will change filenames of input/output files or need to redirect working directory of a framework

    [Service("g/files")]
    [ServiceContract]
    public interface IFilesRPCController
    {
        /// <summary>
        /// OpenRead returns a handle DTO rather than file bytes. CloseFile takes that same handle
        /// type back, so a handle obtained here is released by passing it to CloseFile.
        /// </summary>
        [OperationContract]
        Task<MMFFileHandleDto> OpenRead(OpenReadRequestDto request, CallContext context = default);

        /// <summary>
        /// A bare Task carries no response payload. Completion means the call went through, and a
        /// failure surfaces as an RPC error when the task is awaited.
        /// </summary>
        [OperationContract]
        Task CloseFile(MMFFileHandleDto fileHandle, CallContext context = default);

        [OperationContract]
        Task<FileMetadataDto> GetFileMetadata(GetFileMetadataRequestDto request, CallContext context = default);

        [OperationContract]
        Task<DirectoryMetadataDto> GetDirectoryMetadata(GetDirectoryMetadataRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<FileExistsResponseDto> FileExists(FileExistsRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<DriveMetadataDto> GetDriveMetadata(GetDriveMetadataRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<DirectoryGetDirectoriesResponseDto> DirectoryGetDirectories(DirectoryGetDirectoriesRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<DirectoryGetFilesResponseDto> DirectoryGetFiles(DirectoryGetFilesRequestDto request, CallContext context = default);
        
        /// <summary>
        /// The recursive listing has its own request and response types, so it is a separate
        /// operation rather than a flag on DirectoryGetFiles.
        /// </summary>
        [OperationContract]
        Task<DirectoryGetFilesRecursiveResponseDto> DirectoryGetFilesRecursive(DirectoryGetFilesRecursiveRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<IsFileLockedResponseDto> IsFileLocked(IsFileLockedRequestDto request, CallContext context = default);

        [OperationContract]
        Task CreateEmtpyFile(CreateEmptyFileRequestDto request, CallContext context = default);

        [OperationContract]
        Task DeleteFile(DeleteFileRequestDto request, CallContext context = default);

        [OperationContract]
        Task MoveFile(MoveFileRequestDto request, CallContext context = default);

        [OperationContract]
        Task<MapFilePathResponseDto> MapFilePath(MapFilePathRequestDto request, CallContext context = default);

        [OperationContract]
        Task CreateDirectory(CreateDirectoryRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task MoveDirectory(MoveDirectoryRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task DeleteDirectory(DeleteDirectoryRequestDto request, CallContext context = default);
        
        /// <summary>
        /// HideDirectory and UnhideDirectory each return a response DTO, unlike CreateDirectory,
        /// MoveDirectory and DeleteDirectory, which return only a Task.
        /// </summary>
        [OperationContract]
        Task<HideDirectoryResponseDto> HideDirectory(HideDirectoryRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<UnhideDirectoryResponseDto> UnhideDirectory(UnhideDirectoryRequestDto request, CallContext context = default);

        [OperationContract]
        Task<DirectoryBrowseResultDto> BrowseDirectory(BrowseDirectoryRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<DirectoryExistsResponseDto> DirectoryExists(DirectoryExistsRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<GetLongPathNamesResponseDto> GetLongPathNames(GetLongPathNamesRequestDto request, CallContext context = default);
        
        /// <summary>
        /// These path helpers run as remote calls, so their answers come from the service side's
        /// path rules rather than from the caller's local System.IO.
        /// </summary>
        [OperationContract]
        Task<GetFullPathResponseDto> GetFullPath(GetFullPathRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<GetFileNameResponseDto> GetFileName(GetFileNameRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<IsPathRootedResponseDto> IsPathRooted(IsPathRootedRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<GetPathRootResponseDto> GetPathRoot(GetPathRootRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<DirectoryGetFilesInfoResponseDto> DirectoryGetFilesInfo(DirectoryGetFilesInfoRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<PathCombineResponseDto> PathCombine(PathCombineRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<IsDirectoryWritableResponseDto> IsDirectoryWritable(IsDirectoryWritableRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<GetDrivesResponseDto> GetDrives(GetDrivesRequestDto request, CallContext context = default);
        
        /// <summary>
        /// Directory and file audits share FileSystemAccessAuditResultDto, so code that consumes
        /// the result can handle both the same way.
        /// </summary>
        [OperationContract]
        Task<FileSystemAccessAuditResultDto> AuditDirectoryAccess(AuditDirectoryAccessRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<FileSystemAccessAuditResultDto> AuditFileAccess(AuditFileAccessRequestDto request, CallContext context = default);
        
        [OperationContract]
        Task<FolderCompareResultDto> CompareFolders(CompareFoldersRequestDto request, CallContext context = default);

        [OperationContract]
        Task<FilesLookupResultDto> FilesQuickSearch(FilesLookupRequestDto request, CallContext context = default);

        /// <summary>
        /// This operation's request and response types come from the DatasetExchange namespace, not
        /// the Files one, which links a local file to dataset exchange.
        /// </summary>
        [OperationContract]
        Task<CreateInputDatasetTicketFromLocalFileResponseDto> CreateInputDatasetTicketFromLocalFile(CreateInputDatasetTicketFromLocalFileRequestDto request, CallContext context = default);
    }
}
