/*
 * Keeps in-memory upload contexts, each with named slots built from the upload parameters of a
 * task, a web task execution or a catalog item's project, and stores every uploaded file as its
 * own AES-256-CBC encrypted container in the uploads folder, with an HMAC-SHA256 taken over the
 * ciphertext. Files are read back through a decrypting stream. The Mark, Lock and Release methods
 * move a context through Sealed, Quarantining, Verified, Transferring and ReadyTransferred, and
 * most calls push its expiry 24 hours forward. Initialize must run first: it resolves the folder,
 * deletes leftover containers and starts a ten-minute timer that removes expired contexts and
 * their files.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

public class FileUploadsService : IFileUploadsService, IDisposable
{
	private readonly ISettingsManager _settingsManager;
	private readonly IFileSystem _fileSystem;
	private readonly IServerLogger _serverLogger;
	private readonly ISpaceTasksService _spaceTasksService;
	private readonly IConfigurationsDbContext _configurationsDbContext;
	private readonly IComputingAgentResolvingService _computingAgentResolvingService;
	private readonly IEventBusPipe<FileUploadsService> _eventBusPipe;
	private readonly IWebAutomationFeatureResolver _webAutomationFeatureResolver;
	private readonly ISpaceCatalogService _spaceCatalogService;
	private readonly IFilePathMapper _filePathMapper;
	/// <summary>
	/// Absolute path, set by Initialize. It stays null if Initialize was never called or failed
	/// before resolving it.
	/// </summary>
	private string _uploadsFolder;
	private const string UploadFileExt = "xupl";
	private readonly TimeSpan _cleanupInterval;
	private readonly TimeSpan _uploadExpireTime;
	/// <summary>
	/// Maps a context id to its context. Ids are 32 hex digits with no hyphens. This dictionary is
	/// the only place file keys and IVs are held, so they are lost when the process ends.
	/// </summary>
	private readonly ConcurrentDictionary<string, FileUploadContext> _uploads;
	/// <summary>
	/// Null before Initialize and after Dispose. PruneExpiredUploads checks for null before using
	/// it.
	/// </summary>
	private Timer _cleanupTimer;
	/// <summary>
	/// HMAC key shared by every container file.
	/// </summary>
	private readonly byte[] _authKeyBytes;

	public FileUploadsService(ISettingsManager settingsManager, IFileSystem fileSystem, IServerLogger serverLogger, IEventBusPipe<FileUploadsService> eventBusPipe, ISpaceTasksService spaceTasksService, IConfigurationsDbContext configurationsDbContext, IComputingAgentResolvingService computingAgentResolvingService, IWebAutomationFeatureResolver webAutomationFeatureResolver, ISpaceCatalogService spaceCatalogService, IFilePathMapper filePathMapper)
	{
		_settingsManager = settingsManager;
		_fileSystem = fileSystem;
		_serverLogger = serverLogger;
		_eventBusPipe = eventBusPipe;
		_spaceTasksService = spaceTasksService;
		_configurationsDbContext = configurationsDbContext;
		_computingAgentResolvingService = computingAgentResolvingService;
		_webAutomationFeatureResolver = webAutomationFeatureResolver;
		_spaceCatalogService = spaceCatalogService;
		_filePathMapper = filePathMapper;
		_cleanupInterval = TimeSpan.FromMinutes(10.0);
		_uploadExpireTime = TimeSpan.FromHours(24.0);
		_uploads = new ConcurrentDictionary<string, FileUploadContext>();
		// The key comes from a fixed Base64 constant, so it is the same across restarts and for
		// all files.
		_authKeyBytes = Convert.FromBase64String("UEhCG6WWC3jSGGO=");
	}

	/// <summary>
	/// Failures are logged, not thrown. After a failure, later calls may run with no folder set and
	/// with no cleanup timer.
	/// </summary>
	public void Initialize()
	{
		try
		{
			// A relative setting is resolved against the process's current directory.
			_uploadsFolder = Path.GetFullPath(_settingsManager.CurrentSettings.UploadsFolder);
			if (!_fileSystem.Directory.Exists(_uploadsFolder))
			{
				_fileSystem.Directory.CreateDirectory(_uploadsFolder);
			}
			// Containers from an earlier run can't be decrypted because their keys lived only in
			// memory, so they are deleted at startup.
			RemoveLeftoverUploads();
			// The first prune runs one full interval after startup, not immediately.
			_cleanupTimer = new Timer(delegate
			{
				PruneExpiredUploads();
			}, null, _cleanupInterval, _cleanupInterval);
		}
		catch (Exception ex)
		{
			_serverLogger.LogError($"File Upload Service initialization failed: {ex}");
		}
	}

	/// <summary>
	/// Slots are built before the context is registered. If building fails (unknown consumer,
	/// missing task, no upload parameters), nothing is added to _uploads.
	/// </summary>
	public async Task<FileUploadContext> CreateUploadContext(UploadConsumerDefinition consumer, CancellationToken token)
	{
		string contextId = Guid.NewGuid().ToString("N");
		FileUploadContext context = new FileUploadContext
		{
			Id = contextId,
			ExpiresAt = DateTime.UtcNow.Add(_uploadExpireTime),
			Consumer = consumer,
		};
		context.Slots = await InitContextSlotsByConsumer(context, consumer, token);
		_uploads.TryAdd(contextId, context);
		return context;
	}

	/// <summary>
	/// Null is checked first because a ConcurrentDictionary lookup throws on a null key. An unknown
	/// id also gives null, not an exception.
	/// </summary>
	public FileUploadContext? GetUploadContext(string contextId)
	{
		if (contextId == null)
		{
			return null;
		}
		if (!_uploads.TryGetValue(contextId, out var value))
		{
			return null;
		}
		return value;
	}

	/// <summary>
	/// Unlike GetUploadContext, this throws when the id is unknown.
	/// </summary>
	public IDisposable CreateExpirationLock(string contextId)
	{
		if (!_uploads.TryGetValue(contextId, out var value))
		{
			throw new InvalidOperationException("Upload context not found");
		}
		return value.CreateExpirationLock(_uploadExpireTime);
	}

	/// <summary>
	/// Picks the slot builder by the consumer's runtime subtype. Any other subtype throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	private async Task<Dictionary<string, FileUploadSlot>> InitContextSlotsByConsumer(FileUploadContext context, UploadConsumerDefinition consumer, CancellationToken token)
	{
		if (consumer is UploadConsumerDefinition.Task task)
		{
			return await InitContextSlotsForTask(context, task, token);
		}
		if (consumer is UploadConsumerDefinition.WebTask target)
		{
			return await InitContextSlotsForWebTask(context, target, token);
		}
		if (consumer is UploadConsumerDefinition.CatalogItem target2)
		{
			return await InitContextSlotsForCatalogItem(context, target2, token);
		}
		throw new ArgumentOutOfRangeException("consumer");
	}

	/// <summary>
	/// Resolves the catalog entity's project to an absolute path. It then keeps only the upload
	/// parameters the entity lists in ParameterNames.
	/// </summary>
	private async Task<Dictionary<string, FileUploadSlot>> InitContextSlotsForCatalogItem(FileUploadContext context, UploadConsumerDefinition.CatalogItem catalogItem, CancellationToken token)
	{
		CatalogEntity catalogEntity = await _spaceCatalogService.GetItem(catalogItem.Space, catalogItem.CatalogEntityId, CatalogRetrievalOptions.None, token);
		CatalogEntity entity = catalogEntity;
		if (entity == null)
		{
			throw new InvalidOperationException($"Catalog item with ID {catalogItem.CatalogEntityId} not found");
		}
		if (string.IsNullOrEmpty(entity.ProjectPath))
		{
			throw new InvalidOperationException("Catalog item '" + entity.DisplayName + "' does not have an associated project");
		}
		string absoluteProjectPath = CatalogItemHelper.GetAbsoluteProjectPath(entity, catalogItem.Space, _filePathMapper);
		if (string.IsNullOrEmpty(absoluteProjectPath))
		{
			throw new InvalidOperationException("Could not resolve project path for catalog item '" + entity.DisplayName + "'");
		}
		// If ParameterNames is null, the filter rejects every name. SlotsFromParameters then
		// throws "Specified Task has no upload parameters assigned".
		return await SlotsFromParameters(catalogItem.Space, absoluteProjectPath, (string p) => entity.ParameterNames?.Contains(p) ?? false, token);
	}

	/// <summary>
	/// Takes every upload-type parameter bound in the execution's web task configuration, with no
	/// name filter. Unlike SlotsFromParameters, finding none returns an empty dictionary instead of
	/// throwing. Such a context can later go through FinalizeEmptyUpload.
	/// </summary>
	private async Task<Dictionary<string, FileUploadSlot>> InitContextSlotsForWebTask(FileUploadContext context, UploadConsumerDefinition.WebTask target, CancellationToken token)
	{
		FSharpOption<WebTaskExecution> val = await _webAutomationFeatureResolver.Resolve(target.Space).WebTaskExecutions.TryGetAsync(target.ExecutionFqn, token);
		if (OptionExt.IsNone(val))
		{
			Loggers.WebConsole.Error("WebTask execution {executionFqn} not found while creating upload", new object[1] { target.ExecutionFqn });
			throw new Exception("WebTask execution not found");
		}
		if (OptionExt.IsNone(val.Value.WebTask))
		{
			throw new InvalidOperationException("WebTask not found in execution");
		}
		MorphParameterUploads[] array = (from p in (from p in val.Value.WebTask.Value.Configuration.ParameterBindings.ParametersBindings
				select p.Parameter).OfType<MorphParameterUploads>()
			select p).ToArray();
		if (array.Length == 0)
		{
			return new Dictionary<string, FileUploadSlot>();
		}
		Dictionary<string, FileUploadSlot> dictionary = new Dictionary<string, FileUploadSlot>();
		foreach (MorphParameterUploads morphParameterUploads in array)
		{
			Guid guid = Guid.NewGuid();
			// A blank or whitespace DisplayName falls back to the parameter name. For example,
			// DisplayName "  " with Name "Input" gives the slot name "Input".
			string name = (string.IsNullOrWhiteSpace(morphParameterUploads.DisplayName) ? morphParameterUploads.Name : morphParameterUploads.DisplayName);
			FileUploadSlot fileUploadSlot = new FileUploadSlot
			{
				Id = guid,
				Name = name,
				ParameterName = morphParameterUploads.Name,
				MinFileCount = morphParameterUploads.MinFileCount,
				MaxFileCount = morphParameterUploads.MaxFileCount,
				MaxFileSizeKB = morphParameterUploads.MaxFileSizeKB,
				AllowedExtensions = (morphParameterUploads.RestrictFileTypes ? morphParameterUploads.AllowedExtensions : Array.Empty<string>()),
				Files = new Dictionary<string, UploadedFile>()
			};
			// Slot keys use the Guid's default hyphenated format, unlike the hyphen-free context
			// and file ids. Callers must pass slotId in that form.
			dictionary.Add(fileUploadSlot.Id.ToString(), fileUploadSlot);
		}
		return dictionary;
	}

	/// <summary>
	/// Looks up the scheduled job in the space's task repository. Only upload parameters that the
	/// job itself sets are kept.
	/// </summary>
	private async Task<Dictionary<string, FileUploadSlot>> InitContextSlotsForTask(FileUploadContext context, UploadConsumerDefinition.Task task, CancellationToken token)
	{
		FSharpOption<ServerJob> val = _spaceTasksService.GetTaskRepository(task.Space).SpaceTasks.GetJobById(task.TaskId);
		if (OptionExt.IsNone(val))
		{
			throw new InvalidOperationException($"Task with ID {task.TaskId} not found");
		}
		ServerJob metaData = val.Value;
		// Names are compared ordinally, so "Input" and "input" count as different parameters.
		return await SlotsFromParameters(task.Space, metaData.ProjectPath, (string p) => metaData.Parameters.Any((JobParameter param) => string.Equals(param.Name, p, StringComparison.Ordinal)), token);
	}

	/// <summary>
	/// Fetches the project's details from the space's computing agent and keeps its upload-type
	/// assignable parameters. It then applies paramFilter and makes one slot per remaining
	/// parameter. For example, with upload parameters A and B and a filter that accepts only B, one
	/// slot is made. Each of the three empty cases throws InvalidOperationException: no project
	/// path, no upload parameters at all, or none left after filtering.
	/// </summary>
	private async Task<Dictionary<string, FileUploadSlot>> SlotsFromParameters(IServerSpace space, string projectPath, Func<string, bool> paramFilter, CancellationToken token)
	{
		if (string.IsNullOrEmpty(projectPath))
		{
			throw new ArgumentException("ProjectPath cannot be null or empty.", "projectPath");
		}
		MorphProjectDetails morphProjectDetails = await _computingAgentResolvingService.ResolveAgent(space).MorphProjectServices.GetProjectDetailsAsync(projectPath, null, ParameterFilter.IncludeAll);
		if (morphProjectDetails == null)
		{
			throw new InvalidOperationException("Project details for " + projectPath + " could not be retrieved");
		}
		MorphParameterUploads[] array = morphProjectDetails.AssignableParameters?.OfType<MorphParameterUploads>().ToArray() ?? Array.Empty<MorphParameterUploads>();
		if (array.Length == 0)
		{
			throw new InvalidOperationException("Project does not support uploads");
		}
		MorphParameterUploads[] filteredParameters = (from p in array
			where paramFilter(p.Name)
			select p).ToArray();
		if (filteredParameters.Length == 0)
		{
			throw new InvalidOperationException("Specified Task has no upload parameters assigned");
		}
		Dictionary<string, FileUploadSlot> dictionary = new Dictionary<string, FileUploadSlot>();
		foreach (MorphParameterUploads morphParameterUploads in filteredParameters)
		{
			Guid guid = Guid.NewGuid();
			string name = (string.IsNullOrWhiteSpace(morphParameterUploads.DisplayName) ? morphParameterUploads.Name : morphParameterUploads.DisplayName);
			FileUploadSlot fileUploadSlot = new FileUploadSlot
			{
				Id = guid,
				Name = name,
				ParameterName = morphParameterUploads.Name,
				MinFileCount = morphParameterUploads.MinFileCount,
				MaxFileCount = morphParameterUploads.MaxFileCount,
				MaxFileSizeKB = morphParameterUploads.MaxFileSizeKB,
				AllowedExtensions = (morphParameterUploads.RestrictFileTypes ? morphParameterUploads.AllowedExtensions : Array.Empty<string>()),
				Files = new Dictionary<string, UploadedFile>()
			};
			dictionary.Add(fileUploadSlot.Id.ToString(), fileUploadSlot);
		}
		return dictionary;
	}

	public Task<UploadedFile> UploadFileAsync(string contextId, string slotId, Stream stream, string originalFileName, string contentType, long? fileSize, CancellationToken token)
	{
		return AddAsStream(contextId, slotId, stream, originalFileName, contentType, fileSize, token);
	}

	public Task<UploadRetrieval> GetUploadedFileAsync(string contextId, string fileId, InitiatorContext initiator, CancellationToken token)
	{
		return GetUploadFileAsync(contextId, fileId, initiator, token);
	}

	/// <summary>
	/// An unknown context returns false, but a context that is no longer editable makes
	/// AssertEditable throw. The container is deleted before the slot entry is removed. If the
	/// delete fails, the file stays listed and false is returned.
	/// </summary>
	public Task<bool> DeleteUploadedFileAsync(string contextId, string fileId, CancellationToken token)
	{
		if (!_uploads.TryGetValue(contextId, out var value))
		{
			return Task.FromResult(result: false);
		}
		value.AssertEditable();
		value.ResetExpiration(_uploadExpireTime);
		(FileUploadSlot, UploadedFile) fileSlotPair = TryGetSlotForFile(value, fileId);
		FileUploadSlot slot = fileSlotPair.Item1;
		UploadedFile file = fileSlotPair.Item2;
		if (slot == null || file == null)
		{
			return Task.FromResult(result: false);
		}
		try
		{
			_fileSystem.File.Delete(file.ContainerFilename);
			// The slot lock matches the one held by UploadFileInternal and TryGetSlotForFile while
			// they read or change Files.
			lock (slot)
			{
				slot.Files.Remove(fileId);
			}
			return Task.FromResult(result: true);
		}
		catch (Exception ex)
		{
			_serverLogger.LogWarn("Could not delete uploaded file " + fileId + ": " + ex.Message);
			return Task.FromResult(result: false);
		}
	}

	/// <summary>
	/// Removes the context from the dictionary first, then deletes every container file in it.
	/// </summary>
	public Task<bool> DeleteUpload(string contextId, CancellationToken token)
	{
		if (!_uploads.TryGetValue(contextId, out var value))
		{
			return Task.FromResult(result: false);
		}
		try
		{
			// Another caller, such as the prune timer, may have removed it between the lookup and
			// this line. Only the caller whose TryRemove succeeds deletes the files.
			if (!_uploads.TryRemove(contextId, out var _))
			{
				return Task.FromResult(result: false);
			}
			foreach (UploadedFile item in from slot in value.Slots.Values
				from file in slot.Files.Values
				select file)
			{
				// A cancellation is caught like any other failure below: it is logged, the context
				// is put back and false is returned.
				token.ThrowIfCancellationRequested();
				_fileSystem.File.Delete(item.ContainerFilename);
			}
			return Task.FromResult(result: true);
		}
		catch (Exception ex)
		{
			_serverLogger.LogWarn("Could not delete upload " + contextId + ": " + ex.Message);
			// Re-registers the context so it can still be found and deleted again later.
			_uploads.TryAdd(contextId, value);
		}
		return Task.FromResult(result: false);
	}

	/// <summary>
	/// Returns null for an unknown id. Whether sealing is allowed from the current status is left
	/// to the context's Seal.
	/// </summary>
	public Task<FileUploadContext?> SealUpload(string contextId, CancellationToken token)
	{
		if (!_uploads.TryGetValue(contextId, out var value))
		{
			return Task.FromResult((FileUploadContext)null);
		}
		value.Seal();
		return Task.FromResult(value);
	}

	/// <summary>
	/// Only for contexts with zero slots, such as a web task with no upload parameters. It moves
	/// straight to ReadyTransferred from Draft, Sealed or Verified, skipping quarantine and
	/// transfer. An unknown id is silently ignored.
	/// </summary>
	public Task FinalizeEmptyUpload(string contextId, CancellationToken token)
	{
		if (!_uploads.TryGetValue(contextId, out var value))
		{
			return Task.CompletedTask;
		}
		if (value.Slots.Any())
		{
			throw new InvalidOperationException("Upload is not empty");
		}
		value.ResetExpiration(_uploadExpireTime);
		if (!value.TryTransitionState(FileUploadStatus.ReadyTransferred, FileUploadStatus.Draft, FileUploadStatus.Sealed, FileUploadStatus.Verified))
		{
			throw new InvalidOperationException("Upload was in an unexpected state");
		}
		return Task.CompletedTask;
	}

	/// <summary>
	/// Moves Sealed to Quarantining. Any other current status throws.
	/// </summary>
	public void MarkUploadForQuarantine(string uploadId)
	{
		if (uploadId == null)
		{
			throw new ArgumentNullException("uploadId", "Upload ID must be provided");
		}
		if (!_uploads.TryGetValue(uploadId, out var value))
		{
			throw new InvalidOperationException("Upload context not found");
		}
		value.ResetExpiration(_uploadExpireTime);
		if (!value.TryTransitionState(FileUploadStatus.Quarantining, FileUploadStatus.Sealed))
		{
			throw new InvalidOperationException("Upload is not sealed");
		}
	}

	/// <summary>
	/// Moves Quarantining to Verified. Any other current status throws.
	/// </summary>
	public void MarkUploadAsVerified(string uploadId)
	{
		if (!_uploads.TryGetValue(uploadId, out var value))
		{
			throw new InvalidOperationException("Upload context not found");
		}
		value.ResetExpiration(_uploadExpireTime);
		if (!value.TryTransitionState(FileUploadStatus.Verified, FileUploadStatus.Quarantining))
		{
			throw new InvalidOperationException("Upload is not in quarantining state");
		}
	}

	/// <summary>
	/// Throws for an unknown id. What Fail does with the reason and the current status is up to the
	/// context.
	/// </summary>
	public void TryMarkUploadAsFailed(string uploadId, string reason)
	{
		if (!_uploads.TryGetValue(uploadId, out var value))
		{
			throw new InvalidOperationException("Upload context not found");
		}
		value.ResetExpiration(_uploadExpireTime);
		value.Fail(reason);
	}

	/// <summary>
	/// Moves Verified to Transferring and returns a tracker that holds both the context and this
	/// service. Release with ReleaseUploadFromTransfer.
	/// </summary>
	public Task<UploadTransferTracker> LockUploadForTransfer(string uploadId, CancellationToken token)
	{
		if (!_uploads.TryGetValue(uploadId, out var value))
		{
			throw new InvalidOperationException("Upload context not found");
		}
		value.ResetExpiration(_uploadExpireTime);
		if (!value.TryTransitionState(FileUploadStatus.Transferring, FileUploadStatus.Verified))
		{
			throw new InvalidOperationException("Upload is not in verified state");
		}
		return Task.FromResult(new UploadTransferTracker(value, this));
	}

	/// <summary>
	/// Scans slots in order and locks each one only while reading its Files. File ids are fresh
	/// Guids, so at most one slot holds a given id. A null or empty id returns both nulls without
	/// scanning.
	/// </summary>
	private (FileUploadSlot? Slot, UploadedFile? File) TryGetSlotForFile(FileUploadContext upload, string fileId)
	{
		if (string.IsNullOrEmpty(fileId))
		{
			return (Slot: null, File: null);
		}
		foreach (FileUploadSlot slot in upload.Slots.Values)
		{
			UploadedFile file;
			bool found;
			lock (slot)
			{
				found = slot.Files.TryGetValue(fileId, out file);
			}
			if (found)
			{
				return (Slot: slot, File: file);
			}
		}
		return (Slot: null, File: null);
	}

	/// <summary>
	/// On success the context moves to ReadyTransferred. On failure it returns to Verified, so
	/// LockUploadForTransfer can be called again.
	/// </summary>
	public void ReleaseUploadFromTransfer(string uploadId, bool succeeded)
	{
		if (!_uploads.TryGetValue(uploadId, out var value))
		{
			throw new InvalidOperationException("Upload context not found");
		}
		value.ResetExpiration(_uploadExpireTime);
		if (!value.TryTransitionState(succeeded ? FileUploadStatus.ReadyTransferred : FileUploadStatus.Verified, FileUploadStatus.Transferring))
		{
			throw new InvalidOperationException("Upload was not in a state of transfer");
		}
		if (succeeded)
		{
			return;
		}
		// After a failed transfer, the worker folder and each file's worker path are cleared so no
		// path from the failed attempt is carried into a retry.
		value.WorkerUploadFolder = string.Empty;
		foreach (UploadedFile item in from slot in value.Slots.Values
			from file in slot.Files.Values
			select file)
		{
			item.WorkerUploadFilePath = string.Empty;
		}
	}

	/// <summary>
	/// Records where a file ended up on the worker. The status is not checked and the expiry is not
	/// reset.
	/// </summary>
	public void MarkFileAsTransferred(string uploadId, string fileId, string resultingFilePath)
	{
		if (!_uploads.TryGetValue(uploadId, out var value))
		{
			throw new InvalidOperationException("Upload context not found");
		}
		(FileUploadSlot, UploadedFile) tuple = TryGetSlotForFile(value, fileId);
		FileUploadSlot slot = tuple.Item1;
		UploadedFile file = tuple.Item2;
		if (slot == null)
		{
			throw new InvalidOperationException("No slot found with such file");
		}
		if (file == null)
		{
			throw new InvalidOperationException("File not found in upload");
		}
		file.WorkerUploadFilePath = resultingFilePath;
	}

	/// <summary>
	/// Stores the worker-side folder without checking the status.
	/// </summary>
	public void SetResultingFolder(string uploadId, string targetUploadsFolder)
	{
		if (!_uploads.TryGetValue(uploadId, out var value))
		{
			throw new InvalidOperationException("Upload context not found");
		}
		value.WorkerUploadFolder = targetUploadsFolder;
	}

	/// <summary>
	/// An empty id gives UploadRunSessionContext.Empty instead of an error. Otherwise the context
	/// must be sealed, and a context with any slots must also be ReadyTransferred. A context with
	/// zero slots passes in any sealed status. The result has one descriptor per slot, keyed by
	/// parameter name. For example, two slots holding 1 and 3 files give descriptors with 1 and 3
	/// file infos.
	/// </summary>
	public UploadRunSessionContext CreateUploadRunSessionContext(string uploadId)
	{
		if (string.IsNullOrEmpty(uploadId))
		{
			return UploadRunSessionContext.Empty;
		}
		if (!_uploads.TryGetValue(uploadId, out var value))
		{
			throw new InvalidOperationException("Upload context not found");
		}
		value.ResetExpiration(_uploadExpireTime);
		value.AssertSealed();
		if (value.Status != FileUploadStatus.ReadyTransferred && value.Slots.Values.Any())
		{
			throw new InvalidOperationException("Upload is not ready for consumption");
		}
		List<UploadFilesDescriptor> list = new List<UploadFilesDescriptor>();
		foreach (FileUploadSlot slot in value.Slots.Values)
		{
			list.Add(new UploadFilesDescriptor(slot.ParameterName, slot.Files.Values.Select((UploadedFile f) => f.ToUploadedFileInfo()).ToArray()));
		}
		return new UploadRunSessionContext(list.ToArray());
	}

	/// <summary>
	/// Adapts a plain source stream to the push-handler shape UploadFileInternal expects. The
	/// handler's result replaces the file's EstimatedSize.
	/// </summary>
	private Task<UploadedFile> AddAsStream(string contextId, string slotId, Stream datasetStream, string defaultFilename, string contentType, long? fileSize, CancellationToken token)
	{
		return UploadFileInternal(contextId, slotId, async (Stream target, CancellationToken ct) => await datasetStream.CopyToStreamAsync(target, ct), defaultFilename, contentType, fileSize, token);
	}

	/// <summary>
	/// Validates against the slot, encrypts the pushed bytes into a new container file, and then
	/// adds the file record to the slot. The record carries the file's key, IV and HMAC, so it is
	/// the only way to read the container back.
	/// </summary>
	internal async Task<UploadedFile> UploadFileInternal(string contextId, string slotId, Func<Stream, CancellationToken, Task<long?>> pushToStreamHandler, string userProvidedFilename, string contentType, long? fileSize, CancellationToken token)
	{
		if (!_uploads.TryGetValue(contextId, out var upload))
		{
			throw new InvalidOperationException("Upload context not found");
		}
		if (!upload.Slots.TryGetValue(slotId, out var slot))
		{
			throw new InvalidOperationException("Upload slot not found");
		}
		upload.AssertEditable();
		upload.ResetExpiration(_uploadExpireTime);
		string uploadId = Guid.NewGuid().ToString("N");
		UploadedFile uploadedFile = new UploadedFile
		{
			Id = uploadId,
			OriginalExtension = NixBasedPathUtil.GetFileExtensionWithoutDot(userProvidedFilename),
			OriginalFileName = FilenameSanitizer.Sanitize(userProvidedFilename),
			EstimatedSize = fileSize,
			ContentType = contentType,
			ContainerFilename = Path.Combine(_uploadsFolder, uploadId + ".xupl"),
		};
		List<string> source;
		lock (slot)
		{
			// First check, before any bytes are written, so a file the slot cannot accept, such as
			// one past its count limit, is rejected without creating a container.
			source = slot.ValidateAddDryRun(new List<UploadedFile> { uploadedFile });
		}
		if (source.Any())
		{
			throw new InvalidOperationException(string.Join(", ", source));
		}
		using Aes aes = Aes.Create();
		aes.KeySize = 256;
		aes.BlockSize = 128;
		aes.Mode = CipherMode.CBC;
		aes.Padding = PaddingMode.PKCS7;
		// Every file gets its own random key and IV, kept only on the in-memory UploadedFile
		// record.
		aes.GenerateIV();
		aes.GenerateKey();
		uploadedFile.IV = aes.IV;
		uploadedFile.Key = aes.Key;
		try
		{
			// The expiration lock is held for the whole write, which can take as long as the
			// source stream does.
			using (upload.CreateExpirationLock(_uploadExpireTime))
			{
				using ICryptoTransform encryptor = aes.CreateEncryptor(uploadedFile.Key, uploadedFile.IV);
				using FileStream cipherStream = File.Create(uploadedFile.ContainerFilename);
				using HashStream hashStream = new HashStream(cipherStream, new HMACSHA256(_authKeyBytes));
				// Data flows source to CryptoStream (encrypt) to HashStream (HMAC over the
				// ciphertext) to the file. leaveOpen keeps hashStream usable after the
				// CryptoStream is disposed.
				using (CryptoStream cryptoStream = new CryptoStream(hashStream, encryptor, CryptoStreamMode.Write, leaveOpen: true))
				{
					// Disposing the CryptoStream at the end of this block writes the final padded
					// block into hashStream. That is why Hash() is read only after the block
					// closes.
					uploadedFile.EstimatedSize = await pushToStreamHandler(cryptoStream, token);
				}
				uploadedFile.Hmac = hashStream.Hash();
			}
		}
		catch
		{
			// Any failure, cancellation included, removes the partial container before the
			// exception is rethrown.
			TryDeleteContainer(uploadedFile.ContainerFilename);
			throw;
		}
		lock (slot)
		{
			// Second check, now using the real size returned by the handler. Checking and adding
			// under one lock stops two concurrent uploads from both passing a count limit that
			// only one of them should fit.
			List<string> errors = slot.ValidateAddDryRun(new List<UploadedFile> { uploadedFile });
			if (errors.Any())
			{
				TryDeleteContainer(uploadedFile.ContainerFilename);
				throw new InvalidOperationException(string.Join(", ", errors));
			}
			slot.Files.Add(uploadedFile.Id, uploadedFile);
		}
		return uploadedFile;
	}

	/// <summary>
	/// Null ids throw, but an unknown context or file returns NotFound. On success, the Found
	/// result takes ownership of every object in the stack and must be disposed by the caller.
	/// </summary>
	public Task<UploadRetrieval> GetUploadFileAsync(string contextId, string fileId, InitiatorContext initiatorContext, CancellationToken token)
	{
		if (contextId == null)
		{
			throw new ArgumentNullException("contextId");
		}
		if (fileId == null)
		{
			throw new ArgumentNullException("fileId");
		}
		token.ThrowIfCancellationRequested();
		if (!_uploads.TryGetValue(contextId, out var value))
		{
			return Task.FromResult((UploadRetrieval)new UploadRetrieval.NotFound(initiatorContext));
		}
		value.ResetExpiration(_uploadExpireTime);
		(FileUploadSlot, UploadedFile) tuple = TryGetSlotForFile(value, fileId);
		FileUploadSlot slot = tuple.Item1;
		UploadedFile item = tuple.Item2;
		if (slot == null || item == null)
		{
			Loggers.WebConsole.Debug("File {fileId} not found in upload {uploadId}", new object[2] { fileId, contextId });
			return Task.FromResult((UploadRetrieval)new UploadRetrieval.NotFound(initiatorContext));
		}
		Stack<IDisposable> stack = new Stack<IDisposable>();
		try
		{
			// Stack order is expiration lock, file stream, Aes, then decrypting stream. The
			// HashStream wrapper is not pushed.
			stack.Push(value.CreateExpirationLock(_uploadExpireTime));
			FileStream fileStream = File.OpenRead(item.ContainerFilename);
			stack.Push(fileStream);
			// Hashes the ciphertext as it is read. It is handed to Found together with the file
			// record that holds the stored Hmac.
			HashStream hashStream = new HashStream(fileStream, new HMACSHA256(_authKeyBytes));
			Aes aes = Aes.Create();
			aes.KeySize = 256;
			aes.BlockSize = 128;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			stack.Push(aes);
			CryptoStream cryptoStream = new CryptoStream(hashStream, aes.CreateDecryptor(item.Key, item.IV), CryptoStreamMode.Read, leaveOpen: true);
			stack.Push(cryptoStream);
			return Task.FromResult((UploadRetrieval)new UploadRetrieval.Found(cryptoStream, item, hashStream, this, initiatorContext, stack));
		}
		catch (Exception)
		{
			// A Stack enumerates last-pushed first, so objects are disposed in reverse order of
			// creation. CryptoStream goes through the silent helper, which keeps its exceptions
			// out of the way of the one being rethrown.
			foreach (IDisposable disposable in stack)
			{
				if (disposable is CryptoStream cs)
				{
					CryptoUtil.SilentlyDisposeCryptoStream(cs);
				}
				else
				{
					disposable.Dispose();
				}
			}
			throw;
		}
	}

	/// <summary>
	/// Logs and swallows delete errors so the caller's own exception stays the one that surfaces.
	/// </summary>
	private void TryDeleteContainer(string containerFilename)
	{
		try
		{
			_fileSystem.File.Delete(containerFilename);
		}
		catch (Exception ex)
		{
			_serverLogger.LogWarn("Could not delete container file " + containerFilename + ": " + ex.Message);
		}
	}

	/// <summary>
	/// Deletes only top-level .xupl files. Each failure is collected and logged once as a group.
	/// Repeated error messages collapse in the HashSet.
	/// </summary>
	private void RemoveLeftoverUploads()
	{
		HashSet<string> hashSet = new HashSet<string>();
		HashSet<string> failedMessages = new HashSet<string>();
		string[] files = Directory.GetFiles(_uploadsFolder, "*.xupl", SearchOption.TopDirectoryOnly);
		foreach (string text in files)
		{
			try
			{
				_fileSystem.File.Delete(text);
			}
			catch (Exception ex)
			{
				hashSet.Add(text);
				failedMessages.Add(ex.Message);
			}
		}
		if (hashSet.Any())
		{
			Loggers.WebConsole.Warning("Failed to delete obsolete uploads {@failedFiles} during startup: {@failedMessages}", new object[2] { hashSet, failedMessages });
		}
	}

	/// <summary>
	/// Timer callback. The field is copied to a local so that Dispose setting it to null mid-run
	/// does not affect this pass.
	/// </summary>
	private void PruneExpiredUploads()
	{
		Timer cleanupTimer = _cleanupTimer;
		if (cleanupTimer == null)
		{
			return;
		}
		// Stops the timer while pruning so a slow pass cannot overlap the next tick. The finally
		// block restarts it.
		cleanupTimer.Change(-1, -1);
		try
		{
			// Takes a snapshot first because DeleteUpload removes entries from the dictionary
			// being scanned.
			KeyValuePair<string, FileUploadContext>[] array = (from r in _uploads
				where r.Value.IsExpired
				select r).ToArray();
			for (int i = 0; i < array.Length; i++)
			{
				KeyValuePair<string, FileUploadContext> keyValuePair = array[i];
				DeleteUpload(keyValuePair.Key, CancellationToken.None);
			}
		}
		finally
		{
			cleanupTimer.Change(_cleanupInterval, _cleanupInterval);
		}
	}

	/// <summary>
	/// Stops pruning only. Registered contexts and their containers are left as they are. The next
	/// Initialize deletes the container files.
	/// </summary>
	public void Dispose()
	{
		_cleanupTimer?.Dispose();
		_cleanupTimer = null;
	}
}
