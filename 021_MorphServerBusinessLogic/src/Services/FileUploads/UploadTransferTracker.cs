/*
 * Tracks one upload while it is being transferred to an agent, and tells the owning uploads
 * service how the transfer ended. Callers record each file's temporary and final path as they push
 * it, then either commit with MarkSucceeded or undo with RollbackAsync. Dispose releases the
 * upload from transfer, passing the success flag that those two calls set.
 */
using Morph.Server.BusinessLogic.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

public class UploadTransferTracker : IDisposable
{
    private readonly FileUploadContext _upload;
    private readonly IFileUploadsService _owner;
    private bool _disposed;
    private bool _succeeded;

    /// <summary>
    /// Keyed by file id, so marking the same file again replaces its earlier paths instead of
    /// adding a second entry.
    /// </summary>
    private readonly ConcurrentDictionary<string, FileTransferMarker> _transferredFiles =
        new ConcurrentDictionary<string, FileTransferMarker>();

    private string _targetUploadsFolder = string.Empty;

    public UploadTransferTracker(FileUploadContext upload, IFileUploadsService owner)
    {
        _upload = upload ?? throw new ArgumentNullException(nameof(upload));
        _owner = owner ?? throw new ArgumentNullException(nameof(owner));
    }

    /// <summary>
    /// Builds a new flat list of every file in every slot on each read.
    /// </summary>
    public ICollection<UploadedFile> Files => _upload.Slots.SelectMany(s => s.Value.Files.Values).ToList();

    public ulong GetUploadSize()=> _upload.GetTotalEstimatedSize();

    public void MarkPushingFile(string fileId, string tempFileName, string destPhyFilePath)
    {
        _transferredFiles[fileId] = new FileTransferMarker() { TempFilePath = tempFileName, FinalFilePath = destPhyFilePath  };
    }

    /// <summary>
    /// Reports the target folder and each tracked file's final path to the owner; the success flag
    /// is set only after all of these calls have returned.
    /// </summary>
    public void MarkSucceeded()
    {
        _owner.SetResultingFolder(_upload.Id, _targetUploadsFolder);
        foreach (var marker in _transferredFiles)
        {
            _owner.MarkFileAsTransferred(_upload.Id, marker.Key, marker.Value.FinalFilePath);
        }
        _succeeded = true;
    }

    /// <summary>
    /// Deletes each tracked file at both its final and its temporary path, because a failure may
    /// happen before or after the move; errors are logged and the loop continues.
    /// </summary>
    public async Task RollbackAsync(IAgentFileSystem fileSystem)
    {
        foreach (var tf in _transferredFiles)
        {
            foreach (var file in new[] { tf.Value.FinalFilePath, tf.Value.TempFilePath })
            {
                try
                {
                    if (await fileSystem.FileExistsAsync(file))
                    {
                        await fileSystem.FileDeleteAsync(file);
                    }
                }
                catch (Exception ex)
                {
                    Morph.CSContracts.Logging.Loggers.WebConsole.Error(ex,
                        "Failed to clean up partially transferred file {file}", file);
                }
            }
        }

        if (!string.IsNullOrEmpty(_targetUploadsFolder))
        {
            try
            {
                await fileSystem.DirectoryDeleteAsync(_targetUploadsFolder);
            }
            catch (Exception ex)
            {
                Morph.CSContracts.Logging.Loggers.WebConsole.Error(ex, "Failed to clean up partially transferred files' target folder");
            }
        }
        // Cleared so that a later Dispose reports the transfer as failed.
        _succeeded = false;
    }

    /// <summary>
    /// Safe to call more than once; only the first call releases the upload.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _owner.ReleaseUploadFromTransfer(_upload.Id, _succeeded);
    }

    public void SetTargetFolder(string uploadsFolder)
    {
        _targetUploadsFolder = uploadsFolder;
    }

    private class FileTransferMarker
    {
        public string TempFilePath { get; set; }
        public string FinalFilePath { get; set; }
    }
}
