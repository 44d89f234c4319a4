/*
 * Copies the files of an upload onto the file system of the computing agent that serves its space,
 * and deletes them again when a transferred upload is cleaned up. TransferUploadAsync holds an
 * agent lease and a transfer lock from the uploads service for the whole run. It streams each file
 * into a temporary name inside a new folder under the space's uploads folder, then moves it to its
 * final name, recording both paths on the lock as it goes. On success the lock commits those
 * paths; on any exception the pushed files are rolled back and the exception is rethrown.
 * DeleteTransferredUpload removes the files whose WorkerUploadFilePath is set, and then the
 * upload's worker folder.
 */
#nullable enable

using Morph.Server.BusinessLogic.ComputingAgents;
using Morph.Server.BusinessLogic.Services.FileUploads.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.OperationResult;
using Morph.Server.FSLogic.Services.EventBusLogic;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

public class UploadTransferService : IUploadTransferService
{
    private readonly IFileUploadsService _uploadsService;
    private readonly IFileUtils _fileUtils;
    private readonly ISpacesService _spacesService;
    private readonly IEventBusPipe<UploadTransferService> _eventBusPipe;
    private readonly IComputingAgentResolvingService _computingAgentResolvingService;

    public UploadTransferService(IFileUploadsService uploadsService, IFileUtils fileUtils, ISpacesService spacesService, IEventBusPipe<UploadTransferService> eventBusPipe, IComputingAgentResolvingService computingAgentResolvingService)
    {
        _uploadsService = uploadsService;
        _fileUtils = fileUtils;
        _spacesService = spacesService;
        _eventBusPipe = eventBusPipe;
        _computingAgentResolvingService = computingAgentResolvingService;
    }

    /// <summary>
    /// Resolves the agent for the named space and deletes that upload's files and folder on the
    /// agent, throwing if the agent cannot be resolved.
    /// </summary>
    public async Task DeleteTransferredUpload(FileUploadContext cleanupUpload, string spaceName)
    {
        var space = _spacesService.TryGetSpace(spaceName).ValueOrThrowException("Space not found");

        var agent = _computingAgentResolvingService.ResolveAgent(space) ?? throw new Exception("Failed to resolve agent for space");
        var fileSystem = agent.FileSystem;

        // Failures are collected rather than thrown at once, so one file that cannot be deleted
        // does not stop the deletion of the remaining files or the folder.
        var failures = new List<Exception>();
        foreach (var file in cleanupUpload.Slots.Values.SelectMany(slot => slot.Files.Values.Where(file=>
            // we only delete files that were transferred: 
            !string.IsNullOrEmpty(file.WorkerUploadFilePath))))
        {
            try
            {
                await fileSystem.FileDeleteAsync(file.WorkerUploadFilePath);
            }
            catch (Exception ex)
            {
                Loggers.WebConsole.Warning(ex, "Failed to delete transferred upload file {filePath}", file.WorkerUploadFilePath);
                failures.Add(ex);
            }
        }

        try
        {
            // The folder is only deleted when a path was recorded and the directory still exists,
            // so a missing folder is not counted as a failure.
            if (!string.IsNullOrEmpty(cleanupUpload.WorkerUploadFolder) && await fileSystem.DirectoryExistsAsync(cleanupUpload.WorkerUploadFolder))
            {
                await fileSystem.DirectoryDeleteAsync(cleanupUpload.WorkerUploadFolder);
            }
        }
        catch (Exception ex)
        {
            Loggers.WebConsole.Warning(ex, "Failed to delete transferred upload {UploadId}", cleanupUpload.Id);
            failures.Add(ex);
        }

        // All collected errors, from both the file loop and the folder delete, are reported
        // together in a single AggregateException.
        if (failures.Any())
        {
            throw new AggregateException("Failed to cleanup some files or folders", failures);
        }
    }

    /// <summary>
    /// Runs a whole transfer for one upload; the caller gets the original exception after the
    /// rollback has run.
    /// </summary>
    public async Task TransferUploadAsync(UploadFlowTask upload)
    {
        if(upload == null)
        {
            throw new ArgumentNullException(nameof(upload));
        }

        // The lease is taken before the lock and disposed after it, so the lock is released,
        // reporting success or failure, while the agent lease is still held.
        using(var lease = _computingAgentResolvingService.AcquireAgentLease(upload.Space))
        using (var transfer = await _uploadsService.LockUploadForTransfer(upload.UploadId, upload.Cancellation))
        {
            var fileSystem = lease.Resource.FileSystem;
            // Enqueued before the try block, so the finished event in finally always follows it,
            // whether the transfer succeeds or throws.
            _eventBusPipe.EnqueueEvent(new UploadTransferStartedEvent(upload.Space.Name, upload.Computation.InitiatorContext));
            try
            {
                if (string.IsNullOrEmpty(upload.Space.SpaceSettings.UploadsFolder))
                {
                    throw new Exception("Uploads folder is not set for the Space");
                }

                // Each transfer gets its own folder named with a new GUID, so two transfers into
                // the same uploads folder never share a directory.
                var targetUploadsFolder = await fileSystem.MapPathAsync(upload.Space.SpaceSettings.UploadsFolder, $"uploaded-{Guid.NewGuid():D}", upload.Cancellation);
                // The folder is recorded before it is created, so a rollback after any later
                // failure, such as the free-space check, still deletes it.
                transfer.SetTargetFolder(targetUploadsFolder);
                if (!await fileSystem.DirectoryExistsAsync(targetUploadsFolder, upload.Cancellation))
                {
                    await fileSystem.DirectoryCreateDirectoryAsync(targetUploadsFolder, upload.Cancellation);
                }

                // The whole upload's size is checked against the drive's free bytes before any
                // file is pushed; for example, an upload of 600 MB on a drive with 500 MB free
                // fails here with nothing written.
                if ((await fileSystem.GetDriveMetadataAsync(upload.Space.SpaceSettings.UploadsFolder, upload.Cancellation)).FreeBytesAvailable < transfer.GetUploadSize())
                {
                    throw new IOException("Not enough free space to transfer the uploaded file");
                }

                if (!await fileSystem.IsDirectoryWritableAsync(upload.Space.SpaceSettings.UploadsFolder, upload.Cancellation))
                {
                    throw new IOException("Uploads directory is not writable");
                }

                // Files start with their original names; only names that appear more than once are
                // replaced below.
                var destFilenames = transfer.Files.ToDictionary(t => t.Id, t => t.OriginalFileName);

                // Every file in a group of duplicates is numbered, the first included: three files
                // named report.csv, with base name report and extension csv, become "report
                // (1).csv", "report (2).csv" and "report (3).csv".
                foreach (var group in transfer.Files
                             .GroupBy(file => file.OriginalFileName)
                             .Where(group => group.Count() > 1)
                             .Select(group => group.ToArray())
                             .ToList())
                {
                    var baseName = Path.GetFileNameWithoutExtension(group.First().OriginalFileName);
                    var extension = group.First().OriginalExtension;
                    for (int i = 0; i < group.Length; i++)
                    {
                        destFilenames[group[i].Id] = $"{baseName} ({i + 1}).{extension}";
                    }
                }

                foreach (var file in transfer.Files)
                {
                    // Cancellation is checked once per file; the exception it throws goes through
                    // the catch below, so files already pushed are rolled back.
                    upload.Cancellation.ThrowIfCancellationRequested();

                    var tempWorkerPath = await fileSystem.PathCombineAsync(targetUploadsFolder, _fileUtils.GenerateTempFileName(), upload.Cancellation);
                    var finalWorkerPath =await fileSystem.PathCombineAsync(targetUploadsFolder, destFilenames[file.Id], upload.Cancellation);

                    // Declared with using var inside the loop body, so each retrieved file's
                    // result is disposed at the end of its own iteration, before the next file is
                    // fetched.
                    using var transferResult =
                        await _uploadsService.GetUploadedFileAsync(upload.UploadId, file.Id,
                            upload.Computation.InitiatorContext, upload.Cancellation);
                    if (transferResult is not UploadRetrieval.Found found)
                    {
                        throw new Exception("Failed to retrieve file");
                    }

                    // Recorded before the push so that, if the push or move fails, the rollback
                    // knows both the temporary and the intended final path to delete.
                    transfer.MarkPushingFile(file.Id, tempWorkerPath, finalWorkerPath);
                    await fileSystem.PushFileCreateStream(tempWorkerPath, found.ResultStream, upload.Cancellation);

                    var actualDestPath = await Morph.Server.BusinessLogic.ComputingAgents.AgentFileHelper.MoveRenameOnCollision(
                        fileSystem,
                        tempWorkerPath,
                        finalWorkerPath
                    );

                    // The move may return a different path than requested, so the record is
                    // overwritten with the path the file actually ended at.
                    transfer.MarkPushingFile(file.Id, tempWorkerPath, actualDestPath);
                }

                // Reached only after every file was pushed and moved; this commits the recorded
                // paths to the uploads service.
                transfer.MarkSucceeded();
            }
            catch (Exception ex)
            {
                Loggers.WebConsole.Error(ex, "Failed to transfer upload {UploadId}", upload.UploadId);
                // Deletes whatever was recorded so far before the exception is rethrown.
                await transfer.RollbackAsync(fileSystem);
                throw;
            } 
            finally
            {
                _eventBusPipe.EnqueueEvent(new UploadTransferFinishedEvent(upload.Space.Name, upload.Computation.InitiatorContext));
            }
        }
    }
}
