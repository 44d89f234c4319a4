/*
 * Serves the RPC calls a host process makes to this worker agent: drive mapping, lifecycle
 * control, dataset operations, file system access, project inspection and run sessions. Nearly
 * every method follows the same path: it turns the request DTO into a model with a static builder,
 * hands it to one injected service, and maps the result back to a response DTO. The controller
 * keeps no mutable state of its own. Its only cross-call link is the job registration service:
 * dataset operations register a distributed job id for their whole run, so CancelDistributedJob
 * can cancel that work from another call. Initialize must succeed before the worker is configured;
 * if its checks fail, the worker shuts itself down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Morph.Agent.Interfaces;
using Morph.Agent.Model.Files;
using Morph.Agent.Services;
using Morph.AgentContracts.Grpc.Streaming;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.Configuration;
using Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings;
using Morph.AgentContracts.RPCModels.DatasetExchange;
using Morph.AgentContracts.RPCModels.DatasetOps;
using Morph.AgentContracts.RPCModels.DrivesMapping;
using Morph.AgentContracts.RPCModels.Files;
using Morph.AgentContracts.RPCModels.FilesSearch;
using Morph.AgentContracts.RPCModels.ProjectServices;
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.AgentContracts.RPCModels.Triggers;
using Morph.CSContracts.Logging;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgents.Models.DatasetOps;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using Morph.Server.BusinessLogic.Services.DatasetOperations;
using Morph.Server.BusinessLogic.Services.FilesLookup;
using Morph.Server.BusinessLogic.Services.OutgoingSsl;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Triggers.HostedExecutors;
using ProtoBuf.Grpc;
using Microsoft.FSharp.Core;

namespace Morph.Agent.RPCControllers;

internal partial class AgentRpcController : IDrivesMappingRPCController, IAgentManagementRPCController,
    ITriggersHostRPCController, IDatasetOperationsRpcController, IFilesRPCController, IMorphProjectServicesRPCController,
    IRunSessionRPCController
{
    private readonly ITriggerHostCommandReceiver _triggerHostCommandReceiver;
    private readonly IFileSystem _fileSystem;
    private readonly IFilePathMapper _filePathMapper;
    private readonly IAccessAuditService _accessAuditService;
    private readonly IFileSystemAgentProvider _fileSystemAgentProvider;
    private readonly ICurrentAgentConfigurationService _currentAgentConfigurationService;
    private readonly IRunSessionsAgentProvider _runSessionsAgentProvider;
    private readonly IMorphProjectAgentProvider _morphProjectAgentProvider;
    private readonly IAgentInternalStateManagementService _agentInternalStateManagementService;
    private readonly IWorkerTempPathProbeService _workerTempPathProbeService;
    private readonly IMorphDocumentationAgentProvider _morphDocumentationAgentProvider;
    private readonly INetworkDriveMapperProvider _mappingProvider;
    /// <summary>
    /// Hands out handle ids in OpenRead, and CloseFile takes them back. A caller must keep the
    /// handle id and file size it received and return both when closing.
    /// </summary>
    private readonly IMemoryMappedFilesManager _memoryMappedFilesManager;
    private readonly IFolderCompareUtility _folderCompareUtility;
    private readonly IFilesLookupUtility _filesLookupUtility;
    /// <summary>
    /// Shared by AppendDataset, CreateChartDataset and CancelDistributedJob. Register gives each
    /// job id the token that its operation observes, and Complete ends that registration.
    /// </summary>
    private readonly IJobRegistrationService _jobRegistrationService;
    /// <summary>
    /// Initialize must ready this store before CreateInputDatasetTicketFromLocalFile can put files
    /// into it.
    /// </summary>
    private readonly IAgentLocalDatasetExchangeStore _agentLocalDatasetExchangeStore;
    private readonly IOutgoingSslConfigurationApplier _outgoingSslConfigurationApplier;
    private readonly IDatasetOperationsUtility _datasetOperationsUtility;
    
    
    /// <summary>
    /// Turns the request credentials into a model, awaits the mapping provider, and reports the
    /// outcome as a result object instead of throwing.
    /// </summary>
    public async Task<MapDriveResultDto> MapDrive(MapDriveRequestDto dto, CallContext context = default)
    {
        try
        {
            var securityCredentials = NetworkDriveAuthenticationDtoBuilder.ToModel(dto.Authentication);


            var tcs = _mappingProvider.MapDriveAsync(dto.Drive, dto.ResourceUnc,securityCredentials, context.CancellationToken).ConfigureAwait(false);

            // The first lambda ignores the success value and only flags success. The second copies
            // the provider's error string into ErrorText, so a failed mapping still completes the
            // RPC normally.
            return (await tcs).Either(r => new MapDriveResultDto { Success = true },
                (string e) => new MapDriveResultDto { Success = false, ErrorText = e });
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any other exception, including one thrown while converting the credentials, also
            // becomes a failed result carrying its message. OperationCanceledException is excluded
            // by the filter, so a cancelled call reaches the caller as a cancellation and not as a
            // failed mapping.
            return new MapDriveResultDto { Success = false, ErrorText = ex.Message };
        }

    }

    /// <summary>
    /// Unlike MapDrive and UnmapDrive, this method has no catch, so a provider exception propagates
    /// to the RPC caller.
    /// </summary>
    public async Task<QueryMappedDrivesResponseDto> QueryMappedDisks(QueryMappedDrivesRequestDto request, CallContext context = default)
    {
        // Each mapped drive the provider reports is converted one to one, and the list keeps the
        // provider's order.
        var sources = await _mappingProvider.QueryMappedDisksAsync(context.CancellationToken).ConfigureAwait(false);

        return new QueryMappedDrivesResponseDto
        {
            Values = sources.Select(SystemMappedNetworkDriveDtoBuilder.ToDto).ToList()
        };
    }

    /// <summary>
    /// Mirrors MapDrive and reuses MapDriveResultDto as its reply. A provider error string becomes
    /// ErrorText, and only cancellation escapes as an exception.
    /// </summary>
    public async Task<MapDriveResultDto> UnmapDrive(UnMapDriveRequestDto dto, CallContext context = default)
    {
        try
        {
                var tcs = _mappingProvider.UnmapDriveAsync(dto.Drive, context.CancellationToken).ConfigureAwait(false);
                return (await tcs).Either(r => new MapDriveResultDto { Success = true },
                    (string e) => new MapDriveResultDto { Success = false, ErrorText = e });
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return new MapDriveResultDto { Success = false, ErrorText = ex.Message };
        }
    }

    /// <summary>
    /// Runs two startup checks in a fixed order, temp path first and dataset exchange storage
    /// second. Product configuration is applied only after both checks pass.
    /// </summary>
    public Task Initialize(AgentInitializationDto dto, CallContext context = default)
    {
        // Fail fast and shut down the worker if the configured temp path is unusable.
        var tempPathProbeResult = _workerTempPathProbeService.ProbeWritableTempPath();

        // On failure, the worker is told to shut down before the exception is thrown. The RPC
        // caller then still receives the probe's user message, with the probe's error as the inner
        // exception.
        if (!tempPathProbeResult.IsWritable)
        {
            _agentInternalStateManagementService.ShutdownNow(
                $"Startup temp path validation failed. Path: '{tempPathProbeResult.TempPath}'.");
            throw new InvalidOperationException(tempPathProbeResult.UserMessage, tempPathProbeResult.Error);
        }

        // Make sure the dataset exchange storage is ready; shut down the worker if it is not.
        try
        {
            // This check is reached only after the temp path has proved writable. Any exception
            // from it, of any type, leads to shutdown and a wrapped InvalidOperationException.
            _agentLocalDatasetExchangeStore.EnsureInitialized();
            Loggers.Agent.Information("Dataset input exchange storage initialized successfully.");
        }
        catch (Exception ex)
        {
            _agentInternalStateManagementService.ShutdownNow(
                $"Dataset exchange initialization failed:{ex.Message}");
            throw new InvalidOperationException(
                "Worker startup failed: dataset input exchange storage could not be initialized. " +
                "Check TEMP/TMP and folder permissions for the worker account.",
                ex);
        }

        // Reached only when both checks succeeded. If startup fails earlier, the product id and
        // logs folder are never applied.
        _currentAgentConfigurationService.Configure(dto.ProductId, dto.OtherLogsFolder);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Asks for an immediate shutdown with a fixed reason string, unlike SoftShutdown, which goes
    /// through CompletedAndShutdown.
    /// </summary>
    public Task Shutdown(ShutdownRequestDto request,  CallContext context = default)
    {
        _agentInternalStateManagementService.ShutdownNow("Shutdown command from host");
        return Task.CompletedTask;
    }

    public Task Run(RunRequestDto request, CallContext context = default)
    {
        _agentInternalStateManagementService.Run();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Delegates to CompletedAndShutdown rather than ShutdownNow, and passes no reason.
    /// </summary>
    public Task SoftShutdown(SoftShutdownRequestDto request, CallContext context = default)
    {
        _agentInternalStateManagementService.CompletedAndShutdown();
        return Task.CompletedTask;
    }

    
    /// <summary>
    /// The id matches the one AppendDataset or CreateChartDataset registered, which lets a running
    /// dataset operation be cancelled from a separate call.
    /// </summary>
    public Task CancelDistributedJob(DistributedJobIdentifierDto dto, CallContext context = default)
    {
        _jobRegistrationService.Cancel(dto.DistributedJobId);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Converts the DTO to a settings model and applies it in one synchronous step.
    /// </summary>
    public Task ConfigureOutgoingSsl(OutgoingSslSettingsDto outgoingSslSettingsDto,  CallContext context = default)
    {
        var settings = OutgoingSslSettingsDtoBuilder.ToModel(outgoingSslSettingsDto);
        _outgoingSslConfigurationApplier.Apply(settings);
        return Task.CompletedTask;
    }

    
    /// <summary>
    /// The command is converted and handed to the receiver synchronously, and the returned task is
    /// already complete.
    /// </summary>
    public Task SendCommand(TriggerHostCommandDataDto triggerHostCommandDataDto,  CallContext context = default)
    {
        _triggerHostCommandReceiver.ReceiveMessage(TriggerHostCommandDataDtoBuilder.ToModel(triggerHostCommandDataDto));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Stores all nineteen dependencies, one per field, without checking any of them for null.
    /// </summary>
    public AgentRpcController(
        IFileSystem fileSystem,
        IFilePathMapper filePathMapper,
        IAccessAuditService accessAuditService,
        IFileSystemAgentProvider fileSystemAgentProvider,
        ICurrentAgentConfigurationService currentAgentConfigurationService,
        IRunSessionsAgentProvider runSessionsAgentProvider,
        IMorphProjectAgentProvider morphProjectAgentProvider,
        IAgentInternalStateManagementService agentInternalStateManagementService,
        IWorkerTempPathProbeService workerTempPathProbeService,
        IMorphDocumentationAgentProvider morphDocumentationAgentProvider,
        INetworkDriveMapperProvider mappingProvider,
        IMemoryMappedFilesManager memoryMappedFilesManager,
        IFolderCompareUtility folderCompareUtility,
        IFilesLookupUtility filesLookupUtility,
        IJobRegistrationService jobRegistrationService,
        IDatasetOperationsUtility datasetOperationsUtility,
        IAgentLocalDatasetExchangeStore agentLocalDatasetExchangeStore,
        IOutgoingSslConfigurationApplier outgoingSslConfigurationApplier,
        ITriggerHostCommandReceiver triggerHostCommandReceiver)
    {
        _fileSystem = fileSystem;
        _filePathMapper = filePathMapper;
        _accessAuditService = accessAuditService;
        _fileSystemAgentProvider = fileSystemAgentProvider;
        _currentAgentConfigurationService = currentAgentConfigurationService;
        _runSessionsAgentProvider = runSessionsAgentProvider;
        _morphProjectAgentProvider = morphProjectAgentProvider;
        _agentInternalStateManagementService = agentInternalStateManagementService;
        _workerTempPathProbeService = workerTempPathProbeService;
        _morphDocumentationAgentProvider = morphDocumentationAgentProvider;
        _mappingProvider = mappingProvider;
        _memoryMappedFilesManager = memoryMappedFilesManager;
        _folderCompareUtility = folderCompareUtility;
        _filesLookupUtility = filesLookupUtility;
        _jobRegistrationService = jobRegistrationService;
        _outgoingSslConfigurationApplier = outgoingSslConfigurationApplier;
        _triggerHostCommandReceiver = triggerHostCommandReceiver;
        _datasetOperationsUtility = datasetOperationsUtility;
        _agentLocalDatasetExchangeStore = agentLocalDatasetExchangeStore;
    }

    /// <summary>
    /// Register runs before the try, so Complete in the finally block follows every registration,
    /// whether the append succeeds or throws. The work runs synchronously and observes the
    /// registered token rather than the call's own token, so cancellation arrives through
    /// CancelDistributedJob.
    /// </summary>
    public Task<DatasetOperationResultDto> AppendDataset(AppendDatasetRequestDto requestDto, CallContext context = default)
    {
        var cancellationToken = _jobRegistrationService.Register(requestDto.DistributedJobId);

        try
        {
            var request = DatasetOpsDtoBuilder.FromAppendDatasetRequestDto(requestDto.Request);

            DatasetAppendResult result = _datasetOperationsUtility.Append(request, cancellationToken);

            // Only the warnings from the append result are returned to the caller.
            return Task.FromResult(new DatasetOperationResultDto
            {
                Warnings = result.Warnings
            });
        }
        finally
        {
            _jobRegistrationService.Complete(requestDto.DistributedJobId);
        }
    }


    /// <summary>
    /// As an async iterator, this body does not start until the caller begins enumerating.
    /// Registration therefore happens at the first MoveNextAsync. The finally block runs when
    /// streaming finishes, throws, or the caller disposes the enumerator early, so the job id is
    /// always completed once enumeration has started.
    /// </summary>
    public async IAsyncEnumerable<ChartDatasetChunk> CreateChartDataset(
        CreateChartDatasetRequestDto requestDto,
        CallContext context = default)
    {
        var cancellationToken=_jobRegistrationService.Register(requestDto.DistributedJobId);

        try
        {

            var request = DatasetOpsDtoBuilder.FromCreateChartDatasetDto(requestDto);

            // The chart dataset is built in full, synchronously, before any chunk is sent. The
            // builder then turns the model into a response that carries the stream and its file
            // attributes.
            var result = DatasetOpsDtoBuilder.ToCreateChartDatasetResponseDto(_datasetOperationsUtility.CreateChartDataset(request,cancellationToken));

            // A missing stream fails the call before any chunk is produced.
            if (result.DatasetStream == null)
                throw new InvalidOperationException("Chart dataset stream is null.");

            // A reported content length of 0 is treated as unknown. For a seekable stream, the
            // real length replaces it; for example, 0 with a seekable 4096-byte stream becomes
            // 4096. If reading Length throws, -1 is sent instead. A non-seekable stream keeps 0.
            var safeContentLength = result.ContentLength;
            if (safeContentLength == 0 && result.DatasetStream.CanSeek)
            {
                try { safeContentLength = result.DatasetStream.Length; }
                catch { safeContentLength = -1; }
            }

            // The metadata object is given to the chunk factory below, so the caller receives
            // these file details alongside the streamed data.
            var metadata = new ChartDatasetMetadata
            {
                FileName = result.FileName,
                ContentType = result.ContentType,
                ContentLength = safeContentLength,
                LastModified = result.LastModified,
                TotalSize = ChunkedStreamHelper.GetStreamLength(result.DatasetStream)
            };

            // The helper reads the stream in pieces and wraps each piece with the metadata through
            // the lambda. It uses the job registration token, so CancelDistributedJob stops the
            // stream between chunks.
            await foreach (var chunk in ChunkedStreamHelper.ChunkStreamAsync(
                result.DatasetStream,
                (data, meta) => new ChartDatasetChunk { Data = data, Metadata = meta },
                metadata,
                cancellationToken: cancellationToken))
            {
                yield return chunk;
            }
        }
        finally
        {
            _jobRegistrationService.Complete(requestDto.DistributedJobId);
        }
    }

    public Task<FileMetadataDto> GetFileMetadata(GetFileMetadataRequestDto request, CallContext context = default)
    {
        // Creating the info object does not open the file. Whatever the path holds is reported by
        // the builder.
        var info = _fileSystem.FileInfo.FromFileName(request.FilePath);
        return Task.FromResult(FileMetadataDtoBuilder.BuildFileMetadataDto(info));
    }

    public Task<DirectoryMetadataDto> GetDirectoryMetadata(GetDirectoryMetadataRequestDto request, CallContext context = default)
    {
        var info = _fileSystem.DirectoryInfo.FromDirectoryName(request.DirectoryPath);

        return Task.FromResult(DirectoryMetadataDtoBuilder.BuildDirectoryMetadataDto(info));
    }

    public Task<DriveMetadataDto> GetDriveMetadata(GetDriveMetadataRequestDto request, CallContext context = default)
    {
        // Only the free byte count from the provider's drive metadata is passed back.
        var dirMetadata = _fileSystemAgentProvider.GetDriveMetaData(request.DrivePath);
        return Task.FromResult(new DriveMetadataDto
        {
            FreeBytesAvailable = dirMetadata.FreeBytesAvailable
        });
    }

    public Task<IsFileLockedResponseDto> IsFileLocked(IsFileLockedRequestDto request, CallContext context = default)
    {
        return Task.FromResult(new IsFileLockedResponseDto
        {
            IsLocked = _fileSystemAgentProvider.IsFileLocked(request.FilePath)
        });
    }

    /// <summary>
    /// File.Create truncates an existing file to zero length. The using statement disposes the
    /// stream at once, so no handle stays open after the call.
    /// </summary>
    public Task CreateEmtpyFile(CreateEmptyFileRequestDto request, CallContext context = default)
    {
        using var stream = _fileSystem.File.Create(request.FilePath);
        return Task.CompletedTask;
    }

    public Task DeleteFile(DeleteFileRequestDto request, CallContext context = default)
    {
        _fileSystem.File.Delete(request.FilePath);
        return Task.CompletedTask;
    }

    public Task MoveFile(MoveFileRequestDto request, CallContext context = default)
    {
        // This File.Move overload throws when the destination already exists.
        _fileSystem.File.Move(request.SourceFilePath, request.DestFilePath);
        return Task.CompletedTask;
    }

    public Task CreateDirectory(CreateDirectoryRequestDto request, CallContext context = default)
    {
        _fileSystem.Directory.CreateDirectory(request.DirectoryPath);
        return Task.CompletedTask;
    }

    public Task MoveDirectory(MoveDirectoryRequestDto request, CallContext context = default)
    {
        _fileSystem.Directory.Move(request.SourceDirName, request.DestDirName);
        return Task.CompletedTask;
    }

    public Task DeleteDirectory(DeleteDirectoryRequestDto request, CallContext context = default)
    {
        // This Directory.Delete overload is not recursive, so it throws for a directory that still
        // has contents.
        _fileSystem.Directory.Delete(request.DirPath);
        return Task.CompletedTask;
    }

    public Task<HideDirectoryResponseDto> HideDirectory(HideDirectoryRequestDto request, CallContext context = default)
    {
        // Hidden state is handled by the provider, which reports success as a flag instead of
        // throwing.
        var success = _fileSystemAgentProvider.DirectoryHide(request.Path);
        return Task.FromResult(new HideDirectoryResponseDto
        {
            Success = success
        });
    }

    public Task<UnhideDirectoryResponseDto> UnhideDirectory(UnhideDirectoryRequestDto request, CallContext context = default)
    {
        var success = _fileSystemAgentProvider.DirectoryUnhide(request.Path);
        return Task.FromResult(new UnhideDirectoryResponseDto
        {
            Success = success
        });
    }

    public Task<DirectoryBrowseResultDto> BrowseDirectory(BrowseDirectoryRequestDto request, CallContext context = default)
    {
        var browseResult = _fileSystemAgentProvider.BrowseDirectory(request.DirPath, request.IncludeHidden);
        return Task.FromResult(DirectoryBrowseResultDtoBuilder.ToDto(browseResult));
    }

    public Task<DirectoryExistsResponseDto> DirectoryExists(DirectoryExistsRequestDto request, CallContext context = default)
    {
        var exists = _fileSystem.Directory.Exists(request.DirPath);
        return Task.FromResult(new DirectoryExistsResponseDto
        {
            Exists = exists
        });
    }

    public Task<MapFilePathResponseDto> MapFilePath(MapFilePathRequestDto request, CallContext context = default)
    {
        var mappedPath = _filePathMapper.Map(request.BasePath, request.RelativePath);
        return Task.FromResult(new MapFilePathResponseDto
        {
            Path = mappedPath
        });
    }

    /// <summary>
    /// The returned handle id and size must be kept by the caller and passed to CloseFile, which
    /// rebuilds the handle from them.
    /// </summary>
    public Task<MMFFileHandleDto> OpenRead(OpenReadRequestDto request, CallContext context = default)
    {
        var fileHandle = _memoryMappedFilesManager.OpenRead(request.FilePath);
        return Task.FromResult(new MMFFileHandleDto
        {
            FileSize = fileHandle.FileSize,
            HandleId = fileHandle.HandleId
        });
    }

    public Task CloseFile(MMFFileHandleDto fileHandle, CallContext context = default)
    {
        // Only the two fields the DTO carries are copied, so the manager identifies the handle
        // from these values alone.
        var handle = new MMFFileHandle
        {
            FileSize = fileHandle.FileSize,
            HandleId = fileHandle.HandleId
        };

        _memoryMappedFilesManager.CloseFile(handle);
        return Task.CompletedTask;
    }

    public Task<FileExistsResponseDto> FileExists(FileExistsRequestDto request, CallContext context = default)
    {
        var exists = _fileSystem.File.Exists(request.FilePath);
        return Task.FromResult(new FileExistsResponseDto
        {
            Exists = exists
        });
    }

    public Task<DirectoryGetDirectoriesResponseDto> DirectoryGetDirectories(DirectoryGetDirectoriesRequestDto request, CallContext context = default)
    {
        // The IncludeHidden flag is passed through, and filtering is left to the provider.
        var dirs = _fileSystemAgentProvider.DirectoryGetDirectories(request.Path, request.IncludeHidden);
        return Task.FromResult(new DirectoryGetDirectoriesResponseDto
        {
            Directories = dirs
        });
    }

    public Task<DirectoryGetFilesResponseDto> DirectoryGetFiles(DirectoryGetFilesRequestDto request, CallContext context = default)
    {
        var files = _fileSystemAgentProvider.DirectoryGetFiles(request.Path, request.Mask, request.IncludeHidden);
        return Task.FromResult(new DirectoryGetFilesResponseDto
        {
            Files = files
        });
    }

    public Task<DirectoryGetFilesRecursiveResponseDto> DirectoryGetFilesRecursive(DirectoryGetFilesRecursiveRequestDto request, CallContext context = default)
    {

        // Unlike the non-recursive variant, this call takes no IncludeHidden flag.
        var files = _fileSystemAgentProvider.DirectoryGetFilesRecursive(request.Path, request.Mask);
        return Task.FromResult(new DirectoryGetFilesRecursiveResponseDto
        {
            Files = files
        });
    }

    public Task<GetFullPathResponseDto> GetFullPath(GetFullPathRequestDto request, CallContext context = default)
    {
        // Resolves through the abstraction, so a relative path is made absolute against this
        // agent's current directory and not the caller's.
        var fullPath = _fileSystem.Path.GetFullPath(request.Path);
        return Task.FromResult(new GetFullPathResponseDto
        {
            FullPath = fullPath
        });
    }

    public Task<GetFileNameResponseDto> GetFileName(GetFileNameRequestDto request, CallContext context = default)
    {
        var fileName = _fileSystem.Path.GetFileName(request.Path);
        return Task.FromResult(new GetFileNameResponseDto
        {
            FileName = fileName
        });
    }

    public Task<IsPathRootedResponseDto> IsPathRooted(IsPathRootedRequestDto request, CallContext context = default)
    {
        var result = _fileSystem.Path.IsPathRooted(request.Path);

        return Task.FromResult(new IsPathRootedResponseDto
        {
            IsRooted = result
        });
    }

    public Task<GetPathRootResponseDto> GetPathRoot(GetPathRootRequestDto request, CallContext context = default)
    {
        // The path is taken from the request's Selected member.
        return Task.FromResult(new GetPathRootResponseDto
        {
           PathRoot = _fileSystem.Path.GetPathRoot(request.Selected)
        });
    }

    /// <summary>
    /// Searches the root once per pattern and joins the results, so a file matching two patterns
    /// appears twice. For example, patterns "*.csv" and "data*" both return data1.csv. The combined
    /// list is sorted by full path. An empty pattern list gives an empty array.
    /// </summary>
    public Task<DirectoryGetFilesInfoResponseDto> DirectoryGetFilesInfo(DirectoryGetFilesInfoRequestDto request, CallContext context = default)
    {
        var baseFileInfo = _fileSystem.DirectoryInfo.FromDirectoryName(request.RootFolder);

        // SearchAllDirs switches between searching the root only and searching every subfolder.
        var searchOption = request.SearchAllDirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;


        var filesInfo = request.SearchPatterns
            .SelectMany(searchPattern => baseFileInfo.GetFiles(searchPattern, searchOption))
            .OrderBy(x => x.FullName)
            .Select(FileMetadataDtoBuilder.BuildFileMetadataDto)
            .ToArray();

        return Task.FromResult(new DirectoryGetFilesInfoResponseDto
        {
            FilesInfo = filesInfo
        });
    }

    public Task<PathCombineResponseDto> PathCombine(PathCombineRequestDto request, CallContext context = default)
    {
        return Task.FromResult(new PathCombineResponseDto
        {
           CombinedPath = _fileSystem.Path.Combine(request.Path1, request.Path2)
        });
    }

    public Task<IsDirectoryWritableResponseDto> IsDirectoryWritable(IsDirectoryWritableRequestDto request, CallContext context = default)
    {
        return Task.FromResult(new IsDirectoryWritableResponseDto
        {
            IsWritable = _fileSystemAgentProvider.IsDirectoryWritable(request.Dir)
        });
    }

    public Task<GetDrivesResponseDto> GetDrives(GetDrivesRequestDto request, CallContext context = default)
    {
        var drivesInfo = _fileSystemAgentProvider.GetDrives()
            .Select(DriveInfoItemDtoBuilder.ToDto)
            .ToArray();

        return Task.FromResult(new GetDrivesResponseDto
        {
            Drives = drivesInfo
        });
    }

    public Task<FileSystemAccessAuditResultDto> AuditDirectoryAccess(AuditDirectoryAccessRequestDto request, CallContext context = default)
    {
        // CheckWrite is passed through to the audit, and the builder maps its result to the shared
        // audit DTO type.
        var result = _accessAuditService.AuditDirectoryAccess(request.FullPath, request.CheckWrite);
        return Task.FromResult(AccessAuditDtoBuilder.ToDto(result));
    }

    public Task<FileSystemAccessAuditResultDto> AuditFileAccess(AuditFileAccessRequestDto request, CallContext context = default)
    {
        var auditResult = _accessAuditService.AuditFileAccess(request.FullPath, request.CheckWrite);
        return Task.FromResult(AccessAuditDtoBuilder.ToDto(auditResult));
    }

    public Task<FolderCompareResultDto> CompareFolders(CompareFoldersRequestDto request, CallContext context = default)
    {
        // Only this call and FilesQuickSearch pass the RPC call's cancellation token into the file
        // system work they start.
        var model = _folderCompareUtility.Compare(request.BaseFolderPath, request.OtherFolderPath, context.CancellationToken);
        // The builder is named by its full namespace.
        var result = Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders.FolderCompareResultDtoBuilder.ToDto(model);
        return Task.FromResult(result);
    }

    public Task<FilesLookupResultDto> FilesQuickSearch(FilesLookupRequestDto request, CallContext context = default)
    {
        // The search criteria and the paging settings are converted separately, and both go to one
        // lookup together with the call's cancellation token.
        var filesLookupResult = _filesLookupUtility.Lookup( FilesLookupRequestDtoBuilder.ToModel(request), PagingConfigurationDtoBuilder.ToModel(request.Paging),context.CancellationToken);
        return Task.FromResult(FilesLookupResultDtoBuilder.ToDto(filesLookupResult));
    }

    /// <summary>
    /// Validates the request in order: request not null, space name present, path present, path not
    /// a directory, file exists. Only then is the file put into the exchange store, and the
    /// resulting ticket is returned with the size that was used.
    /// </summary>
    public async Task<CreateInputDatasetTicketFromLocalFileResponseDto> CreateInputDatasetTicketFromLocalFile(
        CreateInputDatasetTicketFromLocalFileRequestDto request,
        CallContext context = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        if (string.IsNullOrWhiteSpace(request.SpaceName))
            throw new ArgumentException("Space name is required.", nameof(request.SpaceName));
        if (string.IsNullOrWhiteSpace(request.DatasetFilePath))
            throw new ArgumentException("Local physical path is required.", nameof(request.DatasetFilePath));

        // The path is made absolute before the checks, so the directory test, the existence test
        // and the stored path all refer to the same resolved location.
        var datasetPath = _fileSystem.Path.GetFullPath(request.DatasetFilePath);
        if (_fileSystem.Directory.Exists(datasetPath))
            throw new InvalidOperationException("Dataset path must point to a file.");

        var fileInfo = _fileSystem.FileInfo.FromFileName(datasetPath);
        if (!fileInfo.Exists)
            throw new FileNotFoundException("Dataset input file was not found.", datasetPath);

        // Preserve the explicit size hint when supplied; otherwise fall back to the actual file size.
        var estimatedSize = request.EstimatedSizeHint ?? fileInfo.Length;

        // The space name is passed as the ticket's security value, and the lifetime comes from the
        // shared default. The file is referred to by its resolved full path.
        var ticket = await _agentLocalDatasetExchangeStore.PutLocalFileAsync(
            datasetPath,
            estimatedSizeHint: estimatedSize,
            securityValue: request.SpaceName,
            ttl: DatasetExchangeDefaults.TicketTtl,
            cancellationToken: context.CancellationToken).ConfigureAwait(false);

        // EstimatedSize echoes the value actually used: the caller's hint when one was given,
        // otherwise the file length on disk.
        return new CreateInputDatasetTicketFromLocalFileResponseDto
        {
            Ticket = ticket,
            EstimatedSize = estimatedSize
        };
    }

    public async Task<MorphGenerateDocumentationResponseDto> GenerateDocumentation(
        MorphGenerateDocumentationRequestDto requestDto,
        CallContext context = default)
    {
        var request = MorphDocumentationDtoBuilder.ToModel(requestDto);

        // The call's cancellation token is not passed on, so cancelling the RPC does not stop
        // generation.
        var response = await _morphDocumentationAgentProvider.GenerateDocumentation(request);

        return MorphDocumentationDtoBuilder.ToDto(response);
    }

    public async Task<MorphProjectDetailsDto> GetProjectDetails(GetProjectDetailsRequestDto request, CallContext context = default)
    {
        // Maps the DTO filter to its model case. A missing filter is an argument error. A
        // specified list with null Names becomes an empty name list. Any other subtype fails with
        // its type name in the message.
        var parameterFilterInstance = request.ParameterFilter switch
        {
            ParameterFilterDto.AllParameters => ParameterFilter.IncludeAll,
            ParameterFilterDto.SpecifiedParameters specifiedParameters => ParameterFilter.NewSpecific(specifiedParameters.Names??[]),
            null => throw new ArgumentNullException(nameof(request.ParameterFilter)),
            _ => throw new InvalidOperationException("Unknown ParameterFilter type: " + request.ParameterFilter.GetType().Name)
        };

        // The project path, startup module and chosen filter go to the provider together, and the
        // model is then converted back to a DTO.
        MorphProjectDetails model = await _morphProjectAgentProvider.GetProjectDetailsAsync(request.ProjectPath, request.StartupModule, parameterFilterInstance);
        return MorphProjectDetailsDtoBuilder.ToDto(model);
    }


    public async Task<MorphProjectModuleInfoCollectionDto> GetProjectModules(GetProjectModulesRequestDto request, CallContext context = default)
    {
        MorphProjectModuleInfoCollection model = await _morphProjectAgentProvider.GetModulesAsync(request.ProjectPath);
        return MorphProjectModuleInfoDtoBuilder.ToDto(model);
    }

    /// <summary>
    /// Awaits the cancellation and returns an empty info object; no session details are reported.
    /// </summary>
    public async Task<RunSessionInfoDto> Cancel(CancelRunSessionRequestDto request, CallContext context = default)
    {
        await _runSessionsAgentProvider.CancelRunSession(request.ComputationId).ConfigureAwait(false);
        return new RunSessionInfoDto();
    }


    /// <summary>
    /// The reason is passed with the computation id, and an empty info object is returned, as in
    /// Cancel.
    /// </summary>
    public async Task<RunSessionInfoDto> Fail(FailRunSessionRequestDto request, CallContext context = default)
    {
        await _runSessionsAgentProvider.FailRunSession(request.ComputationId, request.Reason).ConfigureAwait(false);
        return new RunSessionInfoDto();
    }

    /// <summary>
    /// Applies one reason to every session the provider manages and returns nothing.
    /// </summary>
    public async Task ForceAllToFail(ForceAllToFailRequestDto request, CallContext context = default)
    {
        await _runSessionsAgentProvider.ForceAllToFail(request.Reason).ConfigureAwait(false);
    }

    /// <summary>
    /// The provider's Tag is returned as ComputationId, which is the id that Cancel and Fail later
    /// expect.
    /// </summary>
    public async Task<RunSessionStartResponseDto> StartProject(RunSessionStartRequestDto runSessionStartRequestDto, CallContext context = default)
    {
        var request = RunSessionStartRequestDtoBuilder.ToModel(runSessionStartRequestDto);
        var response = await _runSessionsAgentProvider.StartRunSession(request).ConfigureAwait(false);

        return new RunSessionStartResponseDto()
        {
            ComputationId = response.Tag
        };
    }
}
