/*
 * Checks each file of an upload with a virus scanner before the upload is used, and records the
 * outcome on the uploads service. Initialize has to run first, because it sets up the local
 * quarantine folder. QuarantineUploadAsync marks the upload for quarantine, then runs
 * QuarantineFileAsync on every file, stopping at the first failure. For each file,
 * QuarantineFileAsync copies the content into a temporary file in the quarantine folder and passes
 * it to the first scanner that reports itself available. A clean file's copy is deleted; a file
 * flagged as infected keeps its copy in the quarantine folder.
 */
using Morph.Server.BusinessLogic.Services.FileUploads.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services.EventBusLogic;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

public class UploadsQuarantineService : IUploadsQuarantineService
{
    private readonly IFileSystem _fileSystem;
    private readonly IFileUploadsService _uploadsService;
    private readonly ISettingsManager _settingsManager;
    private readonly IServerLogger _serverLogger;
    private readonly IEventBusPipe<UploadsQuarantineService> _eventBusPipe;
    private readonly IQuarantineFileScanner[] _quarantineFileScanners;
    private readonly IInitiatorContextFactory _initiatorContextFactory;

    public UploadsQuarantineService(IFileSystem fileSystem, IFileUploadsService uploadsService, IServerLogger serverLogger, IEventBusPipe<UploadsQuarantineService> eventBusPipe, IEnumerable<IQuarantineFileScanner> quarantineFileScanners, IInitiatorContextFactory initiatorContextFactory, 
        ISettingsManager settingsManager)
    {
        _fileSystem = fileSystem;
        _uploadsService = uploadsService;
        _serverLogger = serverLogger;
        _eventBusPipe = eventBusPipe;
        _quarantineFileScanners = quarantineFileScanners.ToArray();
        _initiatorContextFactory = initiatorContextFactory;
        _settingsManager = settingsManager;
    }

    private string _quarantineFolder;
    /// <summary>
    /// Resolves the configured quarantine folder to a full path and creates it if needed; any error
    /// is only logged, so startup carries on.
    /// </summary>
    public void Initialize()
    {
        try
        {
            _quarantineFolder = Path.GetFullPath(_settingsManager.CurrentSettings.QuarantineFolder);
            if (!_fileSystem.Directory.Exists(_quarantineFolder))
            {
                _fileSystem.Directory.CreateDirectory(_quarantineFolder);
            }
        }
        catch (Exception ex)
        {
            _serverLogger.LogError($"Quarantine Service initialization failed: {ex}");
        }
    }

    /// <summary>
    /// Returns Success when every file scanned clean, SkippedNoScanners when at least one file
    /// could not be scanned, and the first failing file's result otherwise.
    /// </summary>
    public async Task<QuarantineResult> QuarantineUploadAsync(UploadFlowTask uploadFlowTask)
    {
        // Marked before the try block, so the upload is flagged for quarantine even if the steps
        // below fail.
        _uploadsService.MarkUploadForQuarantine(uploadFlowTask.UploadId);
        var quarantineSkipped = false; // true if at least one file was skipped due to no scanners
        try
        {
            _eventBusPipe.EnqueueEvent(new QuarantineStartedEvent(uploadFlowTask.Space.Name, uploadFlowTask.Computation.InitiatorContext));
            var upload = _uploadsService.GetUploadContext(uploadFlowTask.UploadId);
            if (upload == null)
            {
                _uploadsService.TryMarkUploadAsFailed(uploadFlowTask.UploadId, "Upload not found");
                return QuarantineResult.ScanFailure(new Exception("Upload not found"), string.Empty, string.Empty);
            }

            foreach (var slot in upload.Slots.Values)
            {
                foreach (var uploadedFile in slot.Files.Values)
                {
                    var result = await QuarantineFileAsync(uploadFlowTask.UploadId, uploadedFile.Id, uploadFlowTask.Cancellation);
                    // A skipped file does not stop the loop; for example, with three files of
                    // which one is skipped and two are clean, the upload is still marked verified
                    // and SkippedNoScanners is returned.
                    if (result.IsSkipped)
                    {
                        quarantineSkipped = true;
                    }
                    else if (result.IsSuccess == false) // failure
                    {
                        _uploadsService.TryMarkUploadAsFailed(uploadFlowTask.UploadId,
                            "Quarantine failed: " + result.Exception.Message);
                        return result;
                    }
                }
            }
            // Reached only when no file failed.
            _uploadsService.MarkUploadAsVerified(uploadFlowTask.UploadId);
            return quarantineSkipped ? QuarantineResult.SkippedNoScanners() : QuarantineResult.Success();
        }
        catch (Exception ex)
        {
            // Exceptions from the loop also mark the upload failed, and are then rethrown to the
            // caller.
            _uploadsService.TryMarkUploadAsFailed(uploadFlowTask.UploadId, "Quarantine failed: " + ex.Message);
            throw;
        } 
        finally
        {
            _eventBusPipe.EnqueueEvent(new QuarantineFinishedEvent(uploadFlowTask.Space.Name, uploadFlowTask.Computation.InitiatorContext));
        }
    }

    /// <summary>
    /// Asks each scanner for its status in registration order and returns the first available one,
    /// or null; the check is repeated for every file.
    /// </summary>
    private async Task<IQuarantineFileScanner?> GetAvailableScanner(CancellationToken cancellationToken)
    {
        foreach (var scanner in _quarantineFileScanners)
        {
            var status = await scanner.GetStatusAsync(cancellationToken);
            if (status.IsAvailable)
            {
                return scanner;
            }
        }
        return null;
    }

    public async Task<QuarantineResult> QuarantineFileAsync(string uploadId, string fileId, CancellationToken cancellationToken)
    {
        var tempQuarantineName = string.Empty;
        var scanner = await GetAvailableScanner(cancellationToken);
        
        // With no scanner available the file is skipped before it is retrieved, so nothing is
        // copied to the quarantine folder.
        if (scanner == null)
        {
            return QuarantineResult.SkippedNoScanners();
        }
        
        try
        {
            var initiatorContext = _initiatorContextFactory.ForSystemModule<UploadsQuarantineService>();
            // Retrieved under a system-module initiator context rather than the user who started
            // the upload.
            using var transferResult = await _uploadsService.GetUploadedFileAsync(uploadId, fileId, initiatorContext, cancellationToken);
            // doing explicit pattern matching to make it clear that we handle all cases
            if (transferResult is not UploadRetrieval.Found found)
            {
                throw new Exception("Failed to retrieve file");
            }
            
            tempQuarantineName = Path.Combine(_quarantineFolder, FileSystemUtil.GenerateRandomTempFileName());
            // The stream is closed by this block before the scan starts, so the scanner reads a
            // complete file.
            using (var quarantineStream = _fileSystem.File.Create(tempQuarantineName))
            {
                await found.ResultStream.CopyToStreamAsync(quarantineStream, cancellationToken);
            }
            // Scan the temp file using the available scanner
            var scanResult = await scanner.ScanFileAsync(tempQuarantineName, found.Upload.OriginalFileName, cancellationToken);
            // On a threat the temporary copy is not deleted and stays in the quarantine folder;
            // the result carries the threat name, the scanner id and display name, and the
            // original file name.
            if (scanResult.ThreatsFound)
            {
                Loggers.WebConsole.Warning("Uploaded {OriginalName} is flagged as infected: {ThreatName}",
                    found.Upload.OriginalFileName, scanResult.ThreatName);
                return QuarantineResult.ThreatFound(new Exception(scanResult.FullOutput), scanResult.ThreatName, scanner.Id, scanner.DisplayName, found.Upload.OriginalFileName);
            }
            File.Delete(tempQuarantineName);
            return QuarantineResult.Success();
        }
        catch (Exception ex)
        {
            Loggers.WebConsole.Warning(ex, "Failed to quarantine file");
            // tempQuarantineName is still empty if the failure happened before the copy was named,
            // so there is nothing to delete.
            if (!string.IsNullOrEmpty(tempQuarantineName) && File.Exists(tempQuarantineName))
            {
                File.Delete(tempQuarantineName);
            }
            // The scanner is known to be non-null here, because the try block is only entered
            // after a scanner was found.
            return QuarantineResult.ScanFailure(ex, scanner.Id, string.Empty);
        }
    }
}
