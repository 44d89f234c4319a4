/*
 * Serves as the agent's WCF endpoint, turning each incoming RPC into a call on an injected service
 * and returning the result as a DTO. Requests move in one direction: contract DTOs are converted
 * to models by static DtoBuilder classes, passed to a provider, utility or the
 * System.IO.Abstractions file system, and the returned model is mapped back to a DTO. Most bodies
 * run inside MapFaults or MapFaultsAsync from WcfBase, but drive mapping and unmapping catch
 * exceptions themselves and return an error DTO. Dataset, folder compare and file lookup work
 * registers a distributed job id to get a cancellation token and completes it in a finally block,
 * which ties these calls to CancelDistributedJob. The service behavior creates one instance per
 * session and allows concurrent calls on it, and the instance holds no mutable state except its
 * dispose flag.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Morph.Agent.Interfaces;
using Morph.Agent.Model.Files;
using Morph.Agent.Services;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCContracts.Shared;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.Configuration;
using Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings;
using Morph.AgentContracts.RPCModels.DatasetOps;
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
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.BusinessLogic.Services.DatasetOperations;
using Morph.Server.BusinessLogic.Services.FilesLookup;
using Morph.Server.BusinessLogic.Services.OutgoingSsl;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.DriveMapping;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Triggers.HostedExecutors;
using DrivesMapping = Morph.AgentContracts.RPCModels.DrivesMapping;

namespace Morph.Agent.RPCControllers
{
    
    /// <summary>
    /// WCF RPC end point initial signature : code contracts.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, EnsureOrderedDispatch = false,
        IncludeExceptionDetailInFaults = false)]
    internal partial class WcfEntryPoint : WcfBase, ITriggersHostRPCController, IDatasetOperationsRpcController, IDrivesMappingRPCController, IAgentManagementRPCController, IDuplexHello, IFilesRPCController, IDisposable,
        IMorphProjectServicesRPCController, IRunSessionRPCController
    {
        /// <summary>
        /// Receives trigger host commands after SendCommand converts them from their DTO form.
        /// </summary>
        private readonly ITriggerHostCommandReceiver _triggerHostCommandReceiver;
        /// <summary>
        /// Runs append and chart dataset operations with a token from the job registration service.
        /// </summary>
        private readonly IDatasetOperationsUtility _datasetOperationsUtility;
        private readonly IFileSystem _fileSystem;
        private readonly IFilePathMapper _filePathMapper;
        private readonly IAccessAuditService _accessAuditService;
        private readonly IFileSystemAgentProvider _fileSystemAgentProvider;
        private readonly ICurrentAgentConfigurationService _currentAgentConfigurationService;
        private readonly IRunSessionsAgentProvider _runSessionsAgentProvider;
        private readonly IMorphProjectAgentProvider _morphProjectAgentProvider;
        private readonly IAgentInternalStateManagementService _agentInternalStateManagementService;
        private readonly IMorphDocumentationAgentProvider _morphDocumentationAgentProvider;
        /// <summary>
        /// Maps, unmaps and lists network drives on the agent machine.
        /// </summary>
        private readonly INetworkDriveMapperProvider _mappingProvider;
        /// <summary>
        /// Creates memory-mapped read handles in OpenRead and takes them back in CloseFile by
        /// handle id and size.
        /// </summary>
        private readonly IMemoryMappedFilesManager _memoryMappedFilesManager;
        private readonly IFolderCompareUtility _folderCompareUtility;
        private readonly IFilesLookupUtility _filesLookupUtility;
        /// <summary>
        /// Hands out a cancellation token per distributed job id and must be told when each job
        /// ends. It is shared by every job-style call and by CancelDistributedJob.
        /// </summary>
        private readonly IJobRegistrationService _jobRegistrationService;
        private readonly IOutgoingSslConfigurationApplier _outgoingSslConfigurationApplier;

        /// <summary>
        /// Forwards a trigger host command without waiting for any reply. Nothing is returned to
        /// the caller.
        /// </summary>
        public void SendCommand(TriggerHostCommandDataDto triggerHostCommandDataDto)
        {
            
            MapFaults(() =>
            {
                var model = TriggerHostCommandDataDtoBuilder.ToModel(triggerHostCommandDataDto);
                _triggerHostCommandReceiver.ReceiveMessage(model);
            });
        }
        
        
        /// <summary>
        /// Only the warnings of the native append result are copied back to the caller.
        /// </summary>
        public DatasetOperationResultDto AppendDataset(DatasetAppendRequestDto requestDto, Guid distributedJobId)
        {
            return MapFaults(() =>
            {
                // The distributed job id links this call to CancelDistributedJob, which passes the
                // same id to the job registration service.
                CancellationToken cancellationToken = _jobRegistrationService.Register(distributedJobId);
                try
                {
                    var request = DatasetOpsDtoBuilder.FromAppendDatasetRequestDto(requestDto);
                    var result = _datasetOperationsUtility.Append(request, cancellationToken);
                    return new DatasetOperationResultDto
                    {
                        Warnings = result.Warnings
                    };
                }
                finally
                {
                    // The job is completed in finally, so its registration is released whether the
                    // append succeeds, fails or is cancelled.
                    _jobRegistrationService.Complete(distributedJobId);
                }
            });
        }
        
        /// <summary>
        /// Follows the same register, run and complete pattern as AppendDataset. Here the job id
        /// comes from the request DTO instead of a separate argument.
        /// </summary>
        public CreateChartDatasetResponseDto CreateChartDataset(CreateChartDatasetRequestDto requestDto)
        {
            return MapFaults(() =>
            {
                CancellationToken cancellationToken = _jobRegistrationService.Register(requestDto.DistributedJobId);
                try
                {
                    var request = DatasetOpsDtoBuilder.FromCreateChartDatasetDto(requestDto);
                    var chartDataset = _datasetOperationsUtility.CreateChartDataset(request, cancellationToken);
                    return DatasetOpsDtoBuilder.ToCreateChartDatasetResponseDto(chartDataset);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    // The filter lets an OperationCanceledException pass without logging, so a
                    // cancelled job is not reported as an error. Any other failure is logged and
                    // rethrown with its stack intact, and the finally block still completes the
                    // job.
                    Loggers.Agent.Error(ex, "CreateChartDataset failed");
                    throw;
                }
                finally
                {
                    _jobRegistrationService.Complete(requestDto.DistributedJobId);
                }
            });
        }
        
        /// <summary>
        /// Reports failures as an Error DTO carrying text instead of raising a fault. The caller
        /// must check which result subtype it gets back.
        /// </summary>
        public DrivesMapping.MapDriveResultDto MapDrive(DrivesMapping.MapDriveRequestDto dto)
        {
            try
            {
                // Converts the credentials from the request before mapping. A conversion exception
                // lands in the catch below and becomes an Error result.
                NetworkDriveAuthentication authentication =
                    NetworkDriveAuthenticationDtoBuilder.ToModel(dto.Authentication);

                // Either takes the success branch first and the error text second. The cast to the
                // base DTO type lets both lambdas produce the same result type.
                return _mappingProvider.MapDrive(dto.Drive, dto.ResourceUnc, authentication)
                    .Either(
                        _ => (DrivesMapping.MapDriveResultDto)new DrivesMapping.MapDriveResultDto.Ok(),
                        e => new DrivesMapping.MapDriveResultDto.Error {Text = e});
            }
            catch (Exception ex)
            {
                // Any exception is turned into an Error whose text is the exception message alone.
                // The stack trace is not returned to the caller.
                return new DrivesMapping.MapDriveResultDto.Error {Text = ex.Message };
            }
        }

        /// <summary>
        /// Unlike MapDrive, this runs inside MapFaults, and each mapped drive is converted one by
        /// one into a DTO list.
        /// </summary>
        public DrivesMapping.QueryMappedDrivesResponseDto QueryMappedDisks()
        {
            return MapFaults(() =>
            {
                var mappedDisks = _mappingProvider.QueryMappedDisks();
                return new DrivesMapping.QueryMappedDrivesResponseDto
                {
                    Values = mappedDisks.Select(SystemMappedNetworkDriveDtoBuilder.ToDto).ToList()
                };
            });
        }
        
        /// <summary>
        /// Reuses MapDriveResultDto, so callers read the outcome of an unmap the same way as a map.
        /// </summary>
        public DrivesMapping.MapDriveResultDto UnmapDrive(DrivesMapping.UnMapDriveRequestDto dto)
        {
            try
            {
                return _mappingProvider.UnmapDrive(dto.Drive)
                    .Either(
                        _ => (DrivesMapping.MapDriveResultDto)new DrivesMapping.MapDriveResultDto.Ok(),
                        e => new DrivesMapping.MapDriveResultDto.Error { Text = e});
            }
            catch (Exception ex)
            {
                return new DrivesMapping.MapDriveResultDto.Error {Text = ex.Message };


            }
        }

        /// <summary>
        /// Passes the product id and the other-logs folder from the host into the agent
        /// configuration service.
        /// </summary>
        public void Initialize(AgentInitializationDto dto)
        {
            MapFaults(() =>
            {
                _currentAgentConfigurationService.Configure(dto.ProductId, dto.OtherLogsFolder); 
            });
        }

        /// <summary>
        /// Calls ShutdownNow with a fixed reason text. SoftShutdown calls CompletedAndShutdown on
        /// the same service instead.
        /// </summary>
        public void Shutdown()
        {
            MapFaults(() =>
            {
                _agentInternalStateManagementService.ShutdownNow("Shutdown command from host");
            });
        }

        public void Run()
        {
            MapFaults(() =>
            {
                _agentInternalStateManagementService.Run();
            });
        }

        public void SoftShutdown()
        {
            MapFaults(() =>
            {
                _agentInternalStateManagementService.CompletedAndShutdown();
            });
        }

        /// <summary>
        /// Passes the job id to the job registration service, which issued the token held by the
        /// matching dataset, compare or lookup call.
        /// </summary>
        public void CancelDistributedJob(Guid distributedJobId)
        {
            MapFaults(() =>
            {
                _jobRegistrationService.Cancel(distributedJobId);
            });
        }

        /// <summary>
        /// Converts the SSL settings DTO to a model and hands it to the applier in one step.
        /// </summary>
        public void ConfigureOutgoingSsl(OutgoingSslSettingsDto outgoingSslSettingsDto)
        {
            MapFaults(() =>
            {
                var model = OutgoingSslSettingsDtoBuilder.ToModel(outgoingSslSettingsDto);
                _outgoingSslConfigurationApplier.Apply(model);
            });
        }

        /// <summary>
        /// Parameters are stored as given, with no null checks. A missing dependency only shows up
        /// when the member that uses it runs.
        /// </summary>
        public WcfEntryPoint( IFileSystem fileSystem,
            IFilePathMapper filePathMapper, 
            IAccessAuditService accessAuditService,
            IFileSystemAgentProvider fileSystemAgentProvider,
            ICurrentAgentConfigurationService currentAgentConfigurationService,
            IRunSessionsAgentProvider runSessionsAgentProvider,
            IMorphProjectAgentProvider morphProjectAgentProvider,
            IAgentInternalStateManagementService agentInternalStateManagementService,
            IMorphDocumentationAgentProvider morphDocumentationAgentProvider,
            INetworkDriveMapperProvider mappingProvider,
            IMemoryMappedFilesManager memoryMappedFilesManager,
            IFolderCompareUtility folderCompareUtility,
            IFilesLookupUtility filesLookupUtility,
            IJobRegistrationService jobRegistrationService,
            IDatasetOperationsUtility datasetOperationsUtility,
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
            _morphDocumentationAgentProvider = morphDocumentationAgentProvider;
            _mappingProvider = mappingProvider;
            _memoryMappedFilesManager = memoryMappedFilesManager;
            _folderCompareUtility = folderCompareUtility;
            _filesLookupUtility = filesLookupUtility;
            _jobRegistrationService = jobRegistrationService;
            _outgoingSslConfigurationApplier = outgoingSslConfigurationApplier;
            _triggerHostCommandReceiver = triggerHostCommandReceiver;
            _datasetOperationsUtility = datasetOperationsUtility;
        }



        /// <summary>
        /// Answers through the duplex callback channel of the current operation instead of a return
        /// value. OperationContext.Current is only set while a service operation is running.
        /// </summary>
        public void Hello(string greeting)
        {
            OperationContext.Current.GetCallbackChannel<IHelloCallbackContract>().Reply("response with " + greeting);
        }


        /// <summary>
        /// Echoes the message with the session id of the current channel appended. This lets the
        /// caller see which session served the call.
        /// </summary>
        public string Ping(string message)
        {
            return message + " pong----" + OperationContext.Current.Channel.SessionId +  "--ZZZZZZZ--";
        }
        
        #region IDisposable Support
        /// <summary>
        /// The only mutable field on the instance.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Sets the flag on the first call and does nothing on later calls. No injected service is
        /// disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
        
        /// <summary>
        /// Calls Dispose(true) and does not call GC.SuppressFinalize.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Builds the metadata from a file info object. The path is passed through unchanged, so a
        /// relative path resolves against the agent process's current directory.
        /// </summary>
        public FileMetadataDto GetFileMetadata(string filePath)
        {
            return MapFaults(() =>
            {
                var fileInfo = _fileSystem.FileInfo.FromFileName(filePath);
                return FileMetadataDtoBuilder.BuildFileMetadataDto(fileInfo);
            });
        }

        public DirectoryMetadataDto GetDirectoryMetadata(string filePath)
        {
            return MapFaults(() =>
            {
                var dirInfo = _fileSystem.DirectoryInfo.FromDirectoryName(filePath);
                return DirectoryMetadataDtoBuilder.BuildDirectoryMetadataDto(dirInfo);
            });
        }

        /// <summary>
        /// Of the drive metadata, only FreeBytesAvailable is returned.
        /// </summary>
        public DriveMetadataDto GetDriveMetadata(string drivePath)
        {
            return MapFaults(() =>
            {
                DriveMetadata driveMetaData = _fileSystemAgentProvider.GetDriveMetaData(drivePath);
                return new DriveMetadataDto
                {
                    FreeBytesAvailable = driveMetaData.FreeBytesAvailable
                };
            });
        }

        public bool IsFileLocked(string filePath)
        {
            return MapFaults(() => _fileSystemAgentProvider.IsFileLocked(filePath));
        }

        /// <summary>
        /// File.Create returns an open stream. Disposing it at once releases the handle, and in
        /// System.IO an existing file at the path is truncated to zero length.
        /// </summary>
        public void CreateEmtpyFile(string filePath)
        {
            MapFaults(() =>
            {
                _fileSystem.File.Create(filePath).Dispose();
            });
        }

        public void DeleteFile(string filePath)
        {
            MapFaults(() =>
            {
                _fileSystem.File.Delete(filePath);
            });
        }

        public void MoveFile(string sourceFilePath, string destFilePath)
        {
            MapFaults(() =>
            {
                // Follows System.IO semantics, where the move fails if the destination file
                // already exists.
                _fileSystem.File.Move(sourceFilePath, destFilePath);
            });
        }

        public void CreateDirectory(string directoryPath)
        {
            // The DirectoryInfo returned by CreateDirectory is discarded. In System.IO, missing
            // parent folders are created too.
            MapFaults(() => _fileSystem.Directory.CreateDirectory(directoryPath));
        }

        public void MoveDirectory(string sourceDirName, string destDirName)
        {
            MapFaults(() =>
            {
                _fileSystem.Directory.Move(sourceDirName, destDirName);
            });
        }

        public void DeleteDirectory(string dirPath)
        {
            MapFaults(() =>
            {
                // Uses the single-argument overload, which in System.IO fails on a directory that
                // is not empty.
                _fileSystem.Directory.Delete(dirPath);
            });
        }

        /// <summary>
        /// Returns the provider's boolean result unchanged. UnhideDirectory does the same for the
        /// reverse operation.
        /// </summary>
        public bool HideDirectory(string path)
        {
            return MapFaults(() =>
            {
                return _fileSystemAgentProvider.DirectoryHide(path);
            });
        }

        public bool UnhideDirectory(string path)
        {
            return MapFaults(() =>
            {
                return _fileSystemAgentProvider.DirectoryUnhide(path);
            });
        }

        /// <summary>
        /// The includeHidden flag goes straight to the provider, and the native browse result is
        /// converted to a DTO.
        /// </summary>
        public DirectoryBrowseResultDto BrowseDirectory(string dirPath, bool includeHidden)
        {
            return MapFaults(() =>
            {
                var nativeResult = _fileSystemAgentProvider.BrowseDirectory(dirPath, includeHidden);
                return DirectoryBrowseResultDtoBuilder.ToDto(nativeResult);
            });
        }

        public bool DirectoryExists(string dirPath)
        {
            return MapFaults(() => _fileSystem.Directory.Exists(dirPath));
        }

        /// <summary>
        /// Runs GetLongPathNamesPerformHeavyWork on a thread-pool task and waits at most one minute
        /// for it. Every call logs its elapsed time at trace level.
        /// </summary>
        public string[] GetLongPathNames(string[] physicalPath)
        {
            return MapFaults(() =>
            {
                // Used only to print the limit in the error message. The real wait comes from
                // TimeSpan.FromMinutes(1), which is equal to it.
                const long timeout = 60 * 1000; // 60 seconds seems more than enough

                var sw = Stopwatch.StartNew();
                try
                {
                    var workerTask = Task.Run(() => GetLongPathNamesPerformHeavyWork(physicalPath));
                    var oneMinuteDelayTask = Task.Delay(TimeSpan.FromMinutes(1));

                    // Blocks until the worker finishes or the one-minute delay fires, whichever
                    // comes first.
                    Task.WaitAny(workerTask, oneMinuteDelayTask);
                    // If the delay wins, an exception is thrown, but the worker task is not
                    // stopped by this code.
                    if (!workerTask.IsCompleted)
                        throw new Exception($"{nameof(GetLongPathNames)} failed to execute in time ({timeout / 1000} seconds). That really should not take more than a few seconds. Something is wrong.");
                    // GetAwaiter().GetResult() rethrows a worker exception as itself, not wrapped
                    // in an AggregateException.
                    return workerTask.GetAwaiter().GetResult();

                }
                finally
                {
                    // Runs on success, timeout and failure, so the elapsed time is always logged.
                    sw.Stop();
                    Loggers.Agent.Trace($"{nameof(GetLongPathNames)} done in {sw.Elapsed}");
                }
            });
        }

        /// <summary>
        /// Combining the base path with the relative path is left entirely to the file path mapper.
        /// </summary>
        public string MapFilePath(string basePath, string relativePath)
        {
            return MapFaults(() => _filePathMapper.Map(basePath, relativePath));
        }


        /// <summary>
        /// Only the handle id and file size cross the wire. The caller needs both to close the
        /// handle later.
        /// </summary>
        public MMFFileHandleDto OpenRead(string filePath)
        {
            return MapFaults(() =>
            {
                var handle = _memoryMappedFilesManager.OpenRead(filePath);

                return new MMFFileHandleDto
                {
                    FileSize = handle.FileSize, HandleId = handle.HandleId
                };
            });

        }

        public void CloseFile(MMFFileHandleDto fileHandle)
        {
            MapFaults(() =>
            {
                // Rebuilds the native handle from the two DTO fields, so the manager identifies
                // the open file by these values alone.
                var nativeHandle = new MMFFileHandle()
                {
                    FileSize = fileHandle.FileSize, HandleId = fileHandle.HandleId
                };

                _memoryMappedFilesManager.CloseFile(nativeHandle);
            });
        }

        public bool FileExists(string filePath)
        {
            return MapFaults(() => _fileSystem.File.Exists(filePath));
        }

        /// <summary>
        /// The three directory listings below hand the path, mask and hidden flag straight to the
        /// file system agent provider.
        /// </summary>
        public string[] DirectoryGetDirectories(string path, bool includeHidden)
        {
            return MapFaults(() => _fileSystemAgentProvider.DirectoryGetDirectories(path, includeHidden));
        }

        public string[] DirectoryGetFiles(string path, string mask, bool includeHidden)
        {
            return MapFaults(() => _fileSystemAgentProvider.DirectoryGetFiles(path, mask, includeHidden));
        }

        public string[] DirectoryGetFilesRecursive(string path, string mask)
        {
            return MapFaults(() => _fileSystemAgentProvider.DirectoryGetFilesRecursive(path, mask));
        }

        /// <summary>
        /// The path helpers below run on the agent machine, so results follow that machine's path
        /// rules and current directory.
        /// </summary>
        public string GetFullPath(string path)
        {
            return MapFaults(() => _fileSystem.Path.GetFullPath(path));
        }

        public string GetFileName(string path)
        {
            return MapFaults(() => _fileSystem.Path.GetFileName(path));
        }

        public bool IsPathRooted(string path)
        {
            return MapFaults(() => _fileSystem.Path.IsPathRooted(path));
        }

        public string GetPathRoot(string path)
        {
            return MapFaults(() => _fileSystem.Path.GetPathRoot(path));
        }

        /// <summary>
        /// Collects file metadata for each search pattern under one root, at top level only or
        /// across all subdirectories.
        /// </summary>
        public FileMetadataDto[] DirectoryGetFilesInfo(string rootFolder, string[] searchPatterns, bool searchAllDirs)
        {
            return MapFaults(() =>
            {
                var dirInfo = _fileSystem.DirectoryInfo.FromDirectoryName(rootFolder);
                // For example, searchAllDirs true gives AllDirectories, so files in nested folders
                // are included.
                var searchLevel = searchAllDirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

                // Results for each pattern are concatenated before sorting. With patterns "*.csv"
                // and "*.*", a csv file matches both and appears twice. An empty pattern array
                // gives an empty result.
                return searchPatterns.SelectMany(searchPattern => dirInfo
                            .GetFiles(searchPattern, searchLevel))
                    .OrderBy(x => x.FullName)
                    .Select(FileMetadataDtoBuilder.BuildFileMetadataDto)
                    .ToArray();
            });
        }

        public string PathCombine(string path1, string path2)
        {
            return MapFaults(() => _fileSystem.Path.Combine(path1, path2));
        }

        public bool IsDirectoryWritable(string dir)
        {
            return MapFaults(() => _fileSystemAgentProvider.IsDirectoryWritable(dir));
        }

        public DriveInfoItemDto[] GetDrives()
        {
            return MapFaults(() =>
            {
                var items = _fileSystemAgentProvider.GetDrives();
                return items.Select(DriveInfoItemDtoBuilder.ToDto).ToArray();
            });
        }

        public FileSystemAccessAuditResultDto AuditDirectoryAccess(string fullPath, bool checkWrite)
        {
            return MapFaults(() =>
            {
                var auditResult =  _accessAuditService.AuditDirectoryAccess(fullPath, checkWrite);
                return AccessAuditDtoBuilder.ToDto(auditResult);
            });
        }

        public FileSystemAccessAuditResultDto AuditFileAccess(string fullPath, bool checkWrite)
        {
            return MapFaults(() =>
            {
                var auditResult = _accessAuditService.AuditFileAccess(fullPath, checkWrite);
                return AccessAuditDtoBuilder.ToDto(auditResult);
            });
        }

        /// <summary>
        /// Compares two folders as a cancellable distributed job, completing the registration in
        /// finally as AppendDataset does.
        /// </summary>
        public FolderCompareResultDto CompareFolders(
            string baseFolderPath,
            string otherFolderPath,
            Guid distributedJobId)
        {
            return MapFaults(() =>
            {
                CancellationToken cancellationToken = _jobRegistrationService.Register(distributedJobId);
                try
                {
                    var result = _folderCompareUtility.Compare(baseFolderPath, otherFolderPath, cancellationToken);
                    return FolderCompareResultDtoBuilder.ToDto(result);
                }
                finally
                {
                    _jobRegistrationService.Complete(distributedJobId);
                }
            });
        }

        /// <summary>
        /// The job id and paging settings both come from the request DTO. The id is used to
        /// register the job and to complete it.
        /// </summary>
        public FilesLookupResultDto FilesQuickSearch(FilesLookupRequestDto request)
        {
            return MapFaults(() =>
            {
                CancellationToken cancellationToken = _jobRegistrationService.Register(request.DistributedJobId);
                try
                {
                    // The request and its paging settings are converted separately, then passed
                    // with the token to the lookup utility.
                    var nativeResponse = _filesLookupUtility.Lookup(FilesLookupRequestDtoBuilder.ToModel(request), PagingConfigurationDtoBuilder.ToModel(request.Paging), cancellationToken);

                    return FilesLookupResultDtoBuilder.ToDto(nativeResponse);
                }
                finally
                {
                    _jobRegistrationService.Complete(request.DistributedJobId);
                }
            });
        }

        /// <summary>
        /// Receive a generate doc request. This call generates the documentation and then returns the answer in
        /// the same rpc call
        /// </summary>
        /// <param name="requestDto">Generate doc request</param>
        public async Task<MorphGenerateDocumentationResponseDto> GenerateDocumentation(
            MorphGenerateDocumentationRequestDto requestDto)
        {
            // Awaits the documentation provider inside MapFaultsAsync, so the documentation is
            // generated and returned within this one RPC call.
            return await MapFaultsAsync(async () =>
            {
                var nativeRequest = MorphDocumentationDtoBuilder.ToModel(requestDto);
                var nativeResult = await _morphDocumentationAgentProvider.GenerateDocumentation(nativeRequest);
                return MorphDocumentationDtoBuilder.ToDto(nativeResult);
            });
        }

        public async Task<MorphProjectDetailsDto> GetProjectDetails(string projectPath, string startupModule,
            string[] filteredParameters)
        {
            // Passes the project path, startup module and filtered parameters to the project
            // provider and converts the details it returns.
            return await MapFaultsAsync(async () =>
            {
                var projectDetails =
                    await _morphProjectAgentProvider.GetProjectDetailsAsync(projectPath, startupModule,
                        filteredParameters);
                return MorphProjectDetailsDtoBuilder.ToDto(projectDetails);
            });
        }

        public async Task<MorphProjectModuleInfoCollectionDto> GetProjectModules(string projectPath)
        {
            return await MapFaultsAsync(async () =>
            {
                // Returns the module info of the project at the given path as a DTO.
                var moduleInfo = await _morphProjectAgentProvider.GetModulesAsync(projectPath);
                return MorphProjectModuleInfoDtoBuilder.ToDto(moduleInfo);
            });
        }


        /// <summary>
        /// Returns an empty RunSessionInfoDto once the cancel has been awaited.
        /// ConfigureAwait(false) lets the continuation resume without the captured context.
        /// </summary>
        public async Task<RunSessionInfoDto> Cancel(string computationId)
        {
            return await MapFaultsAsync(async () =>
            {
                await _runSessionsAgentProvider.CancelRunSession(computationId).ConfigureAwait(false);
                return new RunSessionInfoDto();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Like Cancel, but passes the failure reason on and likewise returns an empty info DTO.
        /// </summary>
        public async Task<RunSessionInfoDto> Fail(string computationId, string reason)
        {
            return await MapFaultsAsync(async () =>
            {
                await _runSessionsAgentProvider.FailRunSession(computationId, reason).ConfigureAwait(false);
                return new RunSessionInfoDto();
            }).ConfigureAwait(false);
        }


        /// <summary>
        /// Applies one reason to every run session the provider knows about and returns nothing.
        /// </summary>
        public async Task ForceAllToFail(string reason)
        {
            await MapFaultsAsync(async () =>
            {
                await _runSessionsAgentProvider.ForceAllToFail(reason).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The native response's Tag is returned as the ComputationId. That string is the kind of
        /// id that Cancel and Fail accept.
        /// </summary>
        public async Task<RunSessionStartResponseDto> StartProject(RunSessionStartRequestDto runSessionStartRequestDto)
        {
            return await MapFaultsAsync(async () =>
            {
                var nativeRequest = RunSessionStartRequestDtoBuilder.ToModel(runSessionStartRequestDto);
                var nativeResponse = await _runSessionsAgentProvider.StartRunSession(nativeRequest).ConfigureAwait(false);
                return new RunSessionStartResponseDto()
                {
                    ComputationId = nativeResponse.Tag,
                };
            }).ConfigureAwait(false);
        }
    }
}
