/*
 * Gives the server access to a remote computing agent's file system. Almost every method builds a
 * request DTO, sends it through an IFilesRPCController taken from the proxy pool, and turns the
 * response into a server model, either through a DTO builder or by reading one field. File uploads
 * go through the fast-line service instead of the RPC controller. Reads work with handles:
 * OpenRead or OpenReadAsync returns an MMFFileHandleDto, which is later passed to CloseFileHandle
 * or CloseFileHandleAsync, and both close methods skip the remote call when HandleId is null. The
 * only state is the two injected services.
 */
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.Files;
using Morph.Server.BusinessLogic.AgentSdk.FastLine;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.BusinessLogic.Services.FilesLookup;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.DriveMapping;
using ProtoBuf.Grpc;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy
{
  /// <summary>
  /// Each instance keeps no per-call state beyond the two services set in the constructor, so its
  /// methods do not depend on being called in any order.
  /// </summary>
  public sealed class AgentFileSystem : IAgentFileSystem, IAgentFileSystemBase, ICanInteractViaMMF
  {
    /// <summary>
    /// Every RPC method asks this pool for a fresh IFilesRPCController on each call instead of
    /// holding one controller for the object's lifetime.
    /// </summary>
    private readonly IAgentsRPCServicesProxyPool servicesProxyPool;

    /// <summary>
    /// Used only by PushFileCreateStream, which streams file content outside the files RPC
    /// controller.
    /// </summary>
    readonly IAgentFastLineService _fastLineService;

    /// <summary>
    /// Ctor
    /// </summary>
    public AgentFileSystem(IAgentsRPCServicesProxyPool servicesProxyPool, IAgentFastLineService fastLinePool)
    {
      this.servicesProxyPool = servicesProxyPool;
      _fastLineService = fastLinePool;
    }

    /// <summary>
    /// Sends the path and the hidden-entries flag in one request, then converts the whole listing
    /// with DirectoryBrowseResultDtoBuilder.
    /// </summary>
    public async Task<DirectoryBrowseResult> BrowseDirectoryAsync(string dirPath, bool includeHidden, CancellationToken cancellationToken = default)
    {
      var request = new BrowseDirectoryRequestDto()
      {
        DirPath = dirPath,
        IncludeHidden = includeHidden
      };

      // AsCallContext carries the caller's token into the gRPC call, so cancelling the token
      // cancels the remote request; the other async methods follow the same pattern.
      var response = await servicesProxyPool.Get<IFilesRPCController>().BrowseDirectory(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return DirectoryBrowseResultDtoBuilder.ToModel(response);
    }

    /// <summary>
    /// The response is never read: DirectoryExists is set to true only because the awaited call
    /// finished without throwing.
    /// </summary>
    public async Task<DirectoryMetadata> DirectoryCreateDirectoryAsync(string directoryPath, CancellationToken cancellationToken = default)
    {
      var request = new CreateDirectoryRequestDto()
      {
        DirectoryPath = directoryPath
      };

      await servicesProxyPool.Get<IFilesRPCController>().CreateDirectory(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return new DirectoryMetadata()
      {
        DirectoryExists = true
      };
    }

    public async Task DirectoryDeleteAsync(string dirPath, CancellationToken cancellationToken = default)
    {
      var request = new DeleteDirectoryRequestDto()
      {
        DirPath = dirPath
      };

      await servicesProxyPool.Get<IFilesRPCController>().DeleteDirectory(request, cancellationToken.AsCallContext()).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the agent's Success flag as it arrives, so false means the agent reported that
    /// hiding failed, not that a local check failed.
    /// </summary>
    public async Task<bool> DirectoryHideAsync(string dirPath, CancellationToken cancellationToken = default)
    {
      var request = new HideDirectoryRequestDto()
      {
        Path = dirPath
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().HideDirectory(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.Success;
    }

    public async Task<bool> DirectoryUnhideAsync(string dirPath, CancellationToken cancellationToken = default)
    {
      var request = new UnhideDirectoryRequestDto()
      {
        Path = dirPath
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().UnhideDirectory(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.Success;
    }

    public async Task FileDeleteAsync(string filePath, CancellationToken cancellationToken = default)
    {
      var request = new DeleteFileRequestDto()
      {
        FilePath = filePath
      };

      await servicesProxyPool.Get<IFilesRPCController>().DeleteFile(request, cancellationToken.AsCallContext()).ConfigureAwait(false);
    }

    /// <summary>
    /// Asks the agent, not the server's disk, so the answer reflects the agent machine's file
    /// system.
    /// </summary>
    public async Task<bool> DirectoryExistsAsync(string dirPath, CancellationToken cancellationToken = default)
    {
      var request = new DirectoryExistsRequestDto()
      {
        DirPath = dirPath
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().DirectoryExists(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.Exists;
    }

    /// <summary>
    /// Returns the agent's array unchanged; no sorting or filtering happens on this side beyond the
    /// IncludeHidden flag sent in the request.
    /// </summary>
    public async Task<string[]> DirectoryGetDirectoriesAsync(string path, bool includeHidden, CancellationToken cancellationToken = default)
    {
      var request = new DirectoryGetDirectoriesRequestDto()
      {
        Path = path,
        IncludeHidden = includeHidden
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().DirectoryGetDirectories(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.Directories;
    }

    /// <summary>
    /// The mask is passed through as given and is applied by the agent, only in this directory;
    /// DirectoryGetFilesRecursiveAsync is the variant that descends into subdirectories.
    /// </summary>
    public async Task<string[]> DirectoryGetFilesAsync(string path, string mask, bool includeHidden, CancellationToken cancellationToken = default)
    {
      var request = new DirectoryGetFilesRequestDto()
      {
        Path = path,
        Mask = mask,
        IncludeHidden = includeHidden,
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().DirectoryGetFiles(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.Files;
    }

    public async Task<string[]> DirectoryGetFilesRecursiveAsync(string path, string mask, CancellationToken cancellationToken = default)
    {
      var request = new DirectoryGetFilesRecursiveRequestDto()
      {
        Path = path,
        Mask = mask
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().DirectoryGetFilesRecursive(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.Files;
    }

    public async Task<bool> FileExistsAsync(string filePath, CancellationToken cancellationToken = default)
    {
      var request = new FileExistsRequestDto()
      {
        FilePath = filePath
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().FileExists(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.Exists;
    }

    /// <summary>
    /// Only FreeBytesAvailable is copied into the returned DriveMetadata, so any other
    /// DriveMetadata members keep their default values.
    /// </summary>
    public async Task<DriveMetadata> GetDriveMetadataAsync(string drivePath, CancellationToken cancellationToken = default)
    {
      var request = new GetDriveMetadataRequestDto()
      {
        DrivePath = drivePath
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().GetDriveMetadata(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return new DriveMetadata()
      {
        FreeBytesAvailable = response.FreeBytesAvailable
      };
    }

    /// <summary>
    /// The metadata response is wrapped in a RemoteAgentFile that is given this instance, so the
    /// file object can route further operations back through this file system.
    /// </summary>
    public async Task<AgentFileInfoBase> GetFileInfoAsync(string filePath, CancellationToken cancellationToken = default)
    {
      var request = new GetFileMetadataRequestDto()
      {
        FilePath = filePath
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().GetFileMetadata(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return new RemoteAgentFile(this, response);
    }

    /// <summary>
    /// Unlike GetFileInfoAsync, the result is built by DirectoryMetadataDtoBuilder and gets no
    /// reference back to this file system.
    /// </summary>
    public async Task<AgentDirectoryInfoBase> GetDirectoryInfoAsync(string directoryPath, CancellationToken cancellationToken = default)
    {
      var request = new GetDirectoryMetadataRequestDto()
      {
        DirectoryPath = directoryPath
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().GetDirectoryMetadata(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return DirectoryMetadataDtoBuilder.ToModel(response);
    }

    /// <summary>
    /// Resolves a whole batch of paths in one round trip and returns the agent's PathNames array as
    /// it comes back.
    /// </summary>
    public async Task<string[]> GetLongPathNamesAsync(string[] physicalPath, CancellationToken cancellationToken = default)
    {
      var request = new GetLongPathNamesRequestDto()
      {
        PhysicalPath = physicalPath
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().GetLongPathNames(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.PathNames;
    }

    public async Task<bool> IsFileLockedAsync(string filePath, CancellationToken cancellationToken = default)
    {
      var request = new IsFileLockedRequestDto()
      {
        FilePath = filePath
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().IsFileLocked(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.IsLocked;
    }

    /// <summary>
    /// The agent combines basePath and relativePath by its own rules, which can differ from the
    /// server's path handling.
    /// </summary>
    public async Task<string> MapPathAsync(string basePath, string relativePath, CancellationToken cancellationToken = default)
    {
      var request = new MapFilePathRequestDto()
      {
        BasePath = basePath,
        RelativePath = relativePath
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().MapFilePath(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.Path;
    }

    public async Task DirectoryMoveAsync(string sourceDirName, string destDirName, CancellationToken cancellationToken = default)
    {
      var request = new MoveDirectoryRequestDto()
      {
        SourceDirName = sourceDirName,
        DestDirName = destDirName
      };

      await servicesProxyPool.Get<IFilesRPCController>().MoveDirectory(request, cancellationToken.AsCallContext()).ConfigureAwait(false);
    }

    public async Task FileMoveAsync(string sourceFilePath, string destFilePath, CancellationToken cancellationToken = default)
    {
      var request = new MoveFileRequestDto()
      {
        SourceFilePath = sourceFilePath,
        DestFilePath = destFilePath
      };

      await servicesProxyPool.Get<IFilesRPCController>().MoveFile(request, cancellationToken.AsCallContext()).ConfigureAwait(false);
    }

    /// <summary>
    /// Synchronous counterpart of OpenReadAsync, used by the memory-mapped-file interface. It takes
    /// no token and passes a default CallContext, so the call cannot be cancelled.
    /// </summary>
    public MMFFileHandleDto OpenRead(string filePath)
    {
      var request = new OpenReadRequestDto()
      {
        FilePath = filePath
      };

      // Task.Run runs the async call on a thread-pool thread before blocking on it, so the
      // continuation does not need the caller's synchronization context.
      return Task.Run(async () =>
      {
        return await servicesProxyPool.Get<IFilesRPCController>().OpenRead(request, default(CallContext)).ConfigureAwait(false);
      }).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Blocking version of CloseFileHandleAsync with the same null checks and no cancellation.
    /// </summary>
    public void CloseFileHandle(MMFFileHandleDto mMFFileHandle)
    {
      // A null handle object is a caller error and throws, unlike a handle whose HandleId is null.
      if (mMFFileHandle == null)
        throw new ArgumentNullException(nameof(mMFFileHandle));

      // A handle with no HandleId is treated as never opened on the agent, so no close request is
      // sent and the method returns quietly.
      if (mMFFileHandle.HandleId != null)
      {
        // Blocks the calling thread until the agent confirms the close; any exception from the
        // call is rethrown here by GetResult.
        Task.Run(async () =>
        {
          await servicesProxyPool.Get<IFilesRPCController>().CloseFile(mMFFileHandle, default(CallContext)).ConfigureAwait(false);
        }).GetAwaiter().GetResult();
      }
    }

    /// <summary>
    /// Path helpers such as this one run on the agent, so separators and roots follow the agent's
    /// platform rather than the server's.
    /// </summary>
    public async Task<string> PathGetFullPathAsync(string path, CancellationToken cancellationToken = default)
    {
      var request = new GetFullPathRequestDto()
      {
        Path = path
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().GetFullPath(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.FullPath;
    }

    public async Task<string> PathGetFileNameAsync(string path, CancellationToken cancellationToken = default)
    {
      var request = new GetFileNameRequestDto()
      {
        Path = path
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().GetFileName(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.FileName;
    }

    public async Task<bool> PathIsPathRootedAsync(string selected, CancellationToken cancellationToken = default)
    {
      var request = new IsPathRootedRequestDto()
      {
        Path = selected
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().IsPathRooted(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.IsRooted;
    }

    /// <summary>
    /// The request field is named Selected instead of Path, unlike the other path requests.
    /// </summary>
    public async Task<string> PathGetPathRootAsync(string selected, CancellationToken cancellationToken = default)
    {
      var request = new GetPathRootRequestDto()
      {
        Selected = selected
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().GetPathRoot(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.PathRoot;
    }

    /// <summary>
    /// Sends the root, every search pattern and the recursion flag in one request, and gets back
    /// metadata for all matching files at once.
    /// </summary>
    public async Task<AgentFileInfoBase[]> DirectoryGetFilesInfoAsync(string rootFolder, string[] searchPatterns, bool searchAllDirs, CancellationToken cancellationToken = default)
    {
      var request = new DirectoryGetFilesInfoRequestDto()
      {
        RootFolder = rootFolder,
        SearchPatterns = searchPatterns,
        SearchAllDirs = searchAllDirs
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().DirectoryGetFilesInfo(request, cancellationToken.AsCallContext()).ConfigureAwait(false);


      // Each returned entry becomes a RemoteAgentFile linked to this instance, the same wrapping
      // GetFileInfoAsync uses; for example, three entries in FilesInfo give an array of three
      // RemoteAgentFile objects.
      var directoryMetadataDto =
        response.FilesInfo.Select(x => new
        RemoteAgentFile(this, x)).ToArray();

      return directoryMetadataDto;
    }

    public async Task<string> PathCombineAsync(string path1, string path2, CancellationToken cancellationToken = default)
    {
      var request = new PathCombineRequestDto()
      {
        Path1 = path1,
        Path2 = path2
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().PathCombine(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.CombinedPath;
    }

    /// <summary>
    /// Nothing is returned and the response is not read.
    /// </summary>
    public async Task FileCreateEmptyAsync(string filePath, CancellationToken cancellationToken = default)
    {
      var request = new CreateEmptyFileRequestDto()
      {
        FilePath = filePath
      };

      await servicesProxyPool.Get<IFilesRPCController>().CreateEmtpyFile(request, cancellationToken.AsCallContext()).ConfigureAwait(false);
    }

    /// <summary>
    /// The stream goes to the fast-line service along with metadata holding only the destination
    /// path; reading and disposing inputStream are left to that service and the caller.
    /// </summary>
    public async Task PushFileCreateStream(string destFilePath, System.IO.Stream inputStream, CancellationToken cancellationToken)
    {
      var fileUploadMetadata = new FileUploadMetadata()
      {
        DestFilePath = destFilePath
      };

      await _fastLineService.UploadFileAsync(inputStream, fileUploadMetadata, cancellationToken).ConfigureAwait(false);
    }

    public async Task<bool> IsDirectoryWritableAsync(string dir, CancellationToken cancellationToken = default)
    {
      var request = new IsDirectoryWritableRequestDto()
      {
        Dir = dir
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().IsDirectoryWritable(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return response.IsWritable;
    }

    /// <summary>
    /// The request carries no fields, and the agent reports every drive it chooses to list.
    /// </summary>
    public async Task<DriveInfoItem[]> GetDrivesAsync(CancellationToken cancellationToken = default)
    {
      var request = new GetDrivesRequestDto();
      var drivesResponse = await servicesProxyPool.Get<IFilesRPCController>().GetDrives(request, cancellationToken.AsCallContext()).ConfigureAwait(false);
      // Each drive DTO is converted one by one through DriveInfoItemDtoBuilder.ToModel, so the
      // result has the same order and count as the response.
      return drivesResponse.Drives.Select(DriveInfoItemDtoBuilder.ToModel).ToArray();
    }

    /// <summary>
    /// checkWrite is sent with the path so the agent can include write access in the audit; both
    /// audit methods share AccessAuditDtoBuilder for the result.
    /// </summary>
    public async Task<AccessAuditResult> AuditFileAccessAsync(string fullPath, bool checkWrite, CancellationToken cancellationToken = default)
    {
      var request = new AuditFileAccessRequestDto()
      {
        FullPath = fullPath,
        CheckWrite = checkWrite
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().AuditFileAccess(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return AccessAuditDtoBuilder.ToModel(response);
    }

    public async Task<AccessAuditResult> AuditDirectoryAccessAsync(string fullPath, bool checkWrite, CancellationToken cancellationToken = default)
    {
      var request = new AuditDirectoryAccessRequestDto()
      {
        FullPath = fullPath,
        CheckWrite = checkWrite
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().AuditDirectoryAccess(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

      return AccessAuditDtoBuilder.ToModel(response);
    }

    /// <summary>
    /// Both folders are compared by the agent, and only the finished result crosses the wire to be
    /// converted by FolderCompareResultDtoBuilder.
    /// </summary>
    public async Task<FolderCompareResult> CompareFolders(string fullBasePath, string otherFolderFullPath, CancellationToken cancellationToken)
    {
      var request = new CompareFoldersRequestDto()
      {
        BaseFolderPath = fullBasePath,
        OtherFolderPath = otherFolderFullPath
      };

      var response = await servicesProxyPool.Get<IFilesRPCController>().CompareFolders(request, cancellationToken.AsCallContext());

      return FolderCompareResultDtoBuilder.ToModel(response);
    }

    /// <summary>
    /// The paging settings are merged into the request DTO by FilesLookupRequestDtoBuilder, so each
    /// call fetches one page of FilesQuickSearch results.
    /// </summary>
    public async Task<FilesLookupResult> FilesLookup(FilesLookupRequest request, PagingConfiguration pagingConfiguration, CancellationToken cancellationToken)
    {
      var requestDto = FilesLookupRequestDtoBuilder.ToDto(request, pagingConfiguration);
      var response = await servicesProxyPool.Get<IFilesRPCController>().FilesQuickSearch(requestDto, cancellationToken.AsCallContext());
      return FilesLookupResultDtoBuilder.ToModel(response);
    }

    /// <summary>
    /// Same request as OpenRead, but it honours the caller's cancellation token. The returned
    /// handle should be passed to a close method once reading is done.
    /// </summary>
    public async Task<MMFFileHandleDto> OpenReadAsync(string filePath, CancellationToken cancellationToken = default)
    {
      var request = new OpenReadRequestDto()
      {
        FilePath = filePath
      };

      return await servicesProxyPool.Get<IFilesRPCController>().OpenRead(request, cancellationToken.AsCallContext()).ConfigureAwait(false);
    }

    /// <summary>
    /// Uses the same rules as CloseFileHandle: it throws on a null handle and skips the RPC when
    /// HandleId is null.
    /// </summary>
    public async Task CloseFileHandleAsync(MMFFileHandleDto mMFFileHandle, CancellationToken cancellationToken = default)
    {
      if (mMFFileHandle == null)
        throw new ArgumentNullException(nameof(mMFFileHandle));

      if (mMFFileHandle.HandleId != null)
      {
        await servicesProxyPool.Get<IFilesRPCController>().CloseFile(mMFFileHandle, cancellationToken.AsCallContext()).ConfigureAwait(false);
      }
    }
  }
}
