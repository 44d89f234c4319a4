using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Abstractions;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using Morph.Agent.Interfaces;
using Morph.Agent.Model.Files;
using Morph.CSContracts.Logging;

namespace Morph.Agent.Services;

/// <summary>
/// Manager for memory mapped files with handle-id-based tracking.
/// </summary>
[SuppressMessage("Interoperability", "CA1416:Validate platform compatibility")]
public class MemoryMappedFilesManager : IMemoryMappedFilesManager, IDisposable {
    private readonly IFileSystem _fileSystem;
    private readonly ConcurrentDictionary<string, MemoryMappedFileEntity> _memoryMappedFiles = new();
    private Timer _cleanupTimer;
    private readonly TimeSpan _handleTimeout = TimeSpan.FromMinutes(60);
    private readonly TimeSpan _cleanupInterval = TimeSpan.FromMinutes(5);
    private readonly object _lock = new object();
    /// <summary>
    /// A long is used so Interlocked.Read and Interlocked.Exchange can act on it atomically.
    /// </summary>
    private long _disposedState = 0; // 0 = not disposed, 1 = disposed


    /// <summary>
    /// Initializes a new instance of the MemoryMappedFilesManager class.
    /// </summary>
    /// <param name="fileSystem">The file system abstraction for file operations.</param>
    /// <exception cref="ArgumentNullException">Thrown when fileSystem is null.</exception>
    public MemoryMappedFilesManager(IFileSystem fileSystem) {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        // The first sweep runs one interval after construction, then every five minutes.
        _cleanupTimer = new Timer(CleanupExpiredHandles, null, this._cleanupInterval, this._cleanupInterval);
    }

    /// <summary>
    /// Periodic cleanup method that removes memory mapped files that have exceeded their timeout.
    /// </summary>
    /// <param name="_">State parameter (unused).</param>
    private void CleanupExpiredHandles(object _) {
        var shouldRaiseEmpty = false;
        var expiredEntries = new List<MemoryMappedFileEntity>();

        try {
            lock (_lock) {
                // Check if manager has been disposed
                if (Interlocked.Read(ref _disposedState) != 0) {
                    // A callback already queued when Dispose ran can still arrive, so the flag is
                    // checked under the lock.
                    return;
                }

                var now = DateTime.UtcNow;

                // Keys are selected first and removed afterwards. CloseFile removes without the
                // lock, so a key chosen here may already be gone.
                var toRemove = _memoryMappedFiles
                    .Where(kvp => kvp.Value.ExpiresAtUtc <= now)
                    .Select(kvp => kvp.Key)
                    .ToList();

                foreach (var hashKey in toRemove) {
                    // Only entries this sweep actually removed are disposed, so an entry closed
                    // concurrently by CloseFile is not disposed twice.
                    if (_memoryMappedFiles.TryRemove(hashKey, out var entity)) {
                        expiredEntries.Add(entity);
                    }
                }

                // Check if we removed expired entries and dictionary becomes empty
                if (toRemove.Count > 0 && _memoryMappedFiles.IsEmpty) {
                    shouldRaiseEmpty = true;
                }
            }

            // Dispose expired memory mapped files outside of lock to avoid deadlocks
            foreach (var entity in expiredEntries) {
                try {
                    entity.MemoryMappedFile?.Dispose();
                } catch {
                    // Ignore individual disposal errors
                }
            }
        } catch (Exception) {
            // Ignore all errors during cleanup to prevent timer callback from crashing
        }

        // Notify outside of lock to avoid potential deadlocks
        if (shouldRaiseEmpty) {
            try {
                Loggers.Agent.Verbose("MemoryMappedFilesManager: all memory mapped files have been closed after timeout. Invoke FilesQueueEmpty");
                FilesQueueEmpty?.Invoke(this, EventArgs.Empty);
            } catch {
                // Ignore notification errors
            }
        }
    }

    /// <summary>
    /// Generates a unique memory mapped file name.
    /// </summary>
    /// <returns>A unique memory mapped file name.</returns>
    private string GenerateHandleId() {
        // The handle ID doubles as the system-wide name of the mapping, which other processes open
        // by that name, so it must be unique across the machine.
        return $"tordanix-file-{Guid.NewGuid()}";
    }

    /// <summary>
    /// Closes a specific file using its handle.
    /// </summary>
    /// <param name="fileHandle">The file handle to close.</param>
    /// <exception cref="ArgumentNullException">Thrown when fileHandle is null.</exception>
    public void CloseFile(MMFFileHandle fileHandle) {
        if (fileHandle == null) {
            throw new ArgumentNullException(nameof(fileHandle));
        }

        var shouldRaiseEmpty = false;

        if (this._memoryMappedFiles.TryRemove(fileHandle.HandleId, out var entity)) {
            try {
                entity.MemoryMappedFile.Dispose();
            } catch {
                // Ignore disposal errors
            }
        }

        // Check if dictionary is empty using double-check locking pattern
        if (this._memoryMappedFiles.IsEmpty) {
            // Removal above does not take the lock. The lock orders this check with the sweep and
            // CloseAll, which also test emptiness.
            lock (_lock) {
                if (this._memoryMappedFiles.IsEmpty) {
                    shouldRaiseEmpty = true;
                }
            }
        }

        // Notify outside of lock
        if (shouldRaiseEmpty) {
            try {
                Loggers.Agent.Verbose("MemoryMappedFilesManager: all memory mapped files have been closed. Invoke FilesQueueEmpty");
                FilesQueueEmpty?.Invoke(this, EventArgs.Empty);
            } catch {
                // Ignore notification errors
            }
        }
    }

    /// <summary>
    /// Opens a file for reading and creates a memory mapped file from it.
    /// </summary>
    /// <param name="filePath">The path to the file to open.</param>
    /// <returns>A file handle for the opened file.</returns>
    /// <exception cref="ArgumentException">Thrown when filePath is null or empty.</exception>
    /// <exception cref="IOException">Thrown when the file cannot be opened.</exception>
    [SupportedOSPlatform("windows")]
    public MMFFileHandle OpenRead(string filePath) {
        if (string.IsNullOrEmpty(filePath)) {
            throw new ArgumentException("filePath is empty", nameof(filePath));
        }

        var fileSize = this._fileSystem.FileInfo.FromFileName(filePath).Length;

        // An empty file cannot be mapped, so a handle with FileSize 0 and no HandleId is returned
        // and nothing is stored or timed out for it.
        if (fileSize <= 0) {
            return new MMFFileHandle() {
                FileSize = 0
            };
        }

        var handleId = GenerateHandleId();

        // Create memory mapped file
        FileStream fileStream = null;
        try {
            // Open file stream for reading
            fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);

            // Create memory mapped file named by the generated handle id
            var memoryMappedFile = MemoryMappedFile.CreateFromFile(
                fileStream,
                handleId, // tordanix-file-<guid>
                0, // capacity (0 = use file size)
                MemoryMappedFileAccess.Read,
                HandleInheritability.None,
                false);

            // Successfully created, prevent disposal of fileStream in catch block
            fileStream = null;

            // CreateFromFile was given leaveOpen false, so from here the stream is closed only
            // when the mapping is disposed.
            var timeout = this._handleTimeout;
            var now = DateTime.UtcNow;
            // The expiry is absolute. For example, opened at 10:00 UTC it expires at 11:00, but
            // with the five-minute sweep it is removed at some point between 11:00 and 11:05.
            var entity = new MemoryMappedFileEntity(memoryMappedFile, filePath, now, now.Add(timeout));

            // Store the memory mapped file
            this._memoryMappedFiles.TryAdd(handleId, entity);

            var handle = new MMFFileHandle() {
                FileSize = fileSize,
                HandleId = handleId
            };
            return handle;
        } catch (Exception ex) {
            // Dispose file stream if memory mapping failed
            fileStream?.Dispose();
            Loggers.Agent.Error(ex, "Failed to open memory mapped file '{filePath}'", filePath);
            throw;
        }
    }

    /// <summary>
    /// Gets a value indicating whether there are no memory mapped files in the manager.
    /// </summary>
    public bool IsQueueEmpty => this._memoryMappedFiles.IsEmpty;

    /// <summary>
    /// Gets the total number of active memory mapped files in the manager.
    /// </summary>
    public int TotalActiveFiles => this._memoryMappedFiles.Count;

    /// <summary>
    /// Closes all memory mapped files for this manager.
    /// </summary>
    public void CloseAll() {
        var shouldRaiseEmpty = false;
        var handlesToDispose = new List<MemoryMappedFileEntity>();

        lock (_lock) {
            // The snapshot bounds this pass. Files opened after it are kept, and then the
            // dictionary is not empty and no event fires.
            var allHandles = this._memoryMappedFiles.ToList();

            // Remove all handles and collect them for disposal
            foreach (var kvp in allHandles) {
                if (this._memoryMappedFiles.TryRemove(kvp.Key, out var entity)) {
                    handlesToDispose.Add(entity);
                }
            }

            // Check if we actually removed entries and dictionary is now empty
            if (allHandles.Count > 0 && this._memoryMappedFiles.IsEmpty) {
                // Calling CloseAll on an empty manager raises no event.
                shouldRaiseEmpty = true;
            }
        }

        // Dispose handles outside of lock
        foreach (var entity in handlesToDispose) {
            try {
                entity.MemoryMappedFile.Dispose();
            } catch {
                // Ignore disposal errors
            }
        }

        // Notify outside of lock
        if (shouldRaiseEmpty) {
            try {
                FilesQueueEmpty?.Invoke(this, EventArgs.Empty);
            } catch {
                // Ignore notification errors
            }
        }
    }

    /// <summary>
    /// Event that is raised when all file handles have been closed.
    /// </summary>
    public event EventHandler FilesQueueEmpty;

    /// <summary>
    /// Disposes the memory mapped files manager and releases all resources.
    /// </summary>
    public void Dispose() {
        // Atomically set disposed state to prevent multiple disposal
        if (Interlocked.Exchange(ref _disposedState, 1) != 0) {
            return; // Already disposed
        }

        // Only the periodic sweep is stopped here. Mappings still stored stay open until CloseFile
        // or CloseAll releases them.
        _cleanupTimer?.Dispose();
        _cleanupTimer = null;
    }
}
