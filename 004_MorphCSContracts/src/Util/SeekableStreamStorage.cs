using System.Buffers;
using Morph.ProgramControl;

namespace Morph.CSContracts.Util;

/// <summary>
/// This class represents a wrapper for a possible seekable storage for a given stream
/// If cleanup is required use the returned wrapper
/// </summary>
public static class SeekableStreamStorage
{
    /// <summary>
    /// Sizes above this, or an unknown or negative size, go to a temp file instead of a
    /// MemoryStream; 128 * 1024 * 1024 = 134217728 bytes.
    /// </summary>
    private const int MAX_IN_MEMORY_SIZE_IN_BYTES = 128 * 1024 * 1024; // 128MB in memory max

    /// <summary>
    /// Ensures that the stream is seekable for the first 'headerHintBytes' bytes.
    /// Reads up to 'headerHintBytes' bytes from the source stream asynchronously,
    /// possibly returning fewer than requested if the stream is short.
    /// The returned MemoryStream provides random access to these initial bytes,
    /// enabling safe peeking and random access to prefix data even for non-seekable sources
    /// (e.g., network streams, pipes).
    /// The returned stream is positioned at 0 after construction.
    /// Caller MUST dispose the stream to free resources.
    /// </summary>
    /// <param name="source">The input stream to wrap and make seekable for its header portion.</param>
    /// <param name="headerHintBytes">
    /// The maximum number of bytes to read and buffer for header/prefix access.
    /// Typically 4096–65536 bytes depending on expected header size.
    /// </param>
    /// <param name="token">Cancellation token to cancel the async read operation.</param>
    /// <returns>
    /// A MemoryStream containing the initial bytes of the source, fully seekable within that range,
    /// and a the available bytes in the stream are lower that the passed parameter.
    /// </returns>
    /// <exception cref="ArgumentNullException">Source is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException">headerHintBytes is less than or equal to 0.</exception>
    /// <exception cref="OperationCanceledException">The read operation was canceled via the token.</exception>
    /// <exception cref="InvalidOperationException">Failed to read from the stream.</exception>
    public static async Task<HeaderSeekableResult> MakeSeekableForHeaderAsync(Stream source, int headerHintBytes, CancellationToken token)
    {
        // Both checks run before any buffer is allocated, so a bad argument leaves nothing to
        // dispose.
        ArgumentNullException.ThrowIfNull(source);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(headerHintBytes);

        // Use a capped initial capacity to avoid massive pre-allocation if someone passes bad huge value.
        // We don't know the real size, but headerHintBytes is already capped to sensible values.
        var cappedInitialCapacity = Math.Min(headerHintBytes, 65536);
        // The stream still grows past this capacity when headerHintBytes exceeds 65536; the cap
        // only limits the first allocation.
        var ms = new MemoryStream(cappedInitialCapacity);
        // Stays false until the result owns the MemoryStream, so the outer finally frees it on any
        // exception or cancellation.
        bool success = false;
        try
        {
            // The rented array can be larger than 81920, so each read is bounded by maxToRequest
            // rather than buffer.Length alone.
            var buffer = ArrayPool<byte>.Shared.Rent(81920);  // Use standard 80KB chunk for efficiency
            try
            {
                bool hitEndOfStream = false;
                int remainingToRead = headerHintBytes;
                while (remainingToRead > 0)
                {
                    // Request no more than what's left to read
                    int maxToRequest = Math.Min(buffer.Length, remainingToRead);
                    
                    // ReadAsync may return fewer bytes than requested, so the loop keeps reading
                    // until the hint is filled or the source ends.
                    int read = await source.ReadAsync(buffer.AsMemory(0, maxToRequest), token).ConfigureAwait(false);
                    // Zero bytes means end of stream; the result then holds fewer than
                    // headerHintBytes bytes, possibly none.
                    if (read == 0)
                    {
                        hitEndOfStream = true;
                        break;
                    }

                    // Position remains at end after write
                    ms.Write(buffer, 0, read);
                    // Never goes below zero because each request is capped at the remaining count.
                    remainingToRead -= read;
                }
                // Make seekable: reset position to start for random access
                ms.Position = 0;

                // True only when exactly headerHintBytes were buffered, meaning the source may
                // hold more bytes beyond the prefix. A source of exactly that length also reports
                // true, since no extra read detects its end.
                var hitHeaderHintLimit = (!hitEndOfStream && remainingToRead == 0);

                // The wrapper takes ownership of the MemoryStream and disposes it with itself.
                var headerSeekableResult = new HeaderSeekableResult(new SeekableWrapper(ms, true), hitHeaderHintLimit);
                success = true;

                return headerSeekableResult;
            }
            finally
            {
                // Always return the rented buffer to the pool
                ArrayPool<byte>.Shared.Return(buffer);
            }
        }
        finally
        {
            // On success the caller owns the stream through the result, so disposing here would
            // hand back a closed stream.
            if (!success)
            {
                ms.Dispose();
            }
        }
    }

    /// <summary>
    /// Ensures the stream is seekable by rebuilding it if necessary.
    /// If the stream supports seeking, it's returned unchanged.
    /// If not, all remaining content is read into scratch space (memory
    /// or temp file) and returned as a seekable view.
    /// Good for processing streams from network/pipes where random access is needed later.
    /// Returns a wrapper that owns any rebuilt resource.
    /// Uses bounded in-memory/temp-file strategy with scratch limit support.
    /// </summary>
    /// <param name="source">The input stream to make seekable.</param>
    /// <param name="estimatedSize">
    /// Optional hint about expected size. Helps choose in-memory vs on-disk storage.
    /// If exceeds scratch limit, forces disk storage.
    /// If null, decides based on whether it can get better performance in memory
    /// </param>
    /// <param name="token">Cancellation token to abort the rebuild operation.</param>
    /// <returns>A wrapper around either a seekable stream or temp file for cleanup.</returns>
    /// <exception cref="ArgumentNullException">Source is null.</exception>
    /// <exception cref="OperationCanceledException">The rebuild was canceled via the token.</exception>
    /// <exception cref="InvalidOperationException">Failed to read from the source stream or access the temp folder.</exception>
    public static async Task<SeekableWrapper> MakeSeekableAsync(Stream source, long? estimatedSize, CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(source);

        // A seekable source is rewound and returned as is; the wrapper does not own it, so
        // disposing the wrapper leaves the caller's stream open.
        if (source.CanSeek)
        {
            if (source.Position != 0)
            {
                source.Position = 0;
            }

            return new SeekableWrapper(source, false);
        }
        
        // Created before the copy so an unknown or large estimatedSize already picks the temp file
        // before any bytes arrive.
        var scratch = CreateSeekableScratch(estimatedSize, token);
        try
        {
            // Copies all content into scratch space
            await source.CopyToAsync(scratch.Stream, 81920, token).ConfigureAwait(false);
            // Rewound so the caller reads from the start of the copied content rather than its
            // end.
            scratch.Stream.Position = 0;

            return scratch;
        }
        catch (Exception)
        {
            // Releases the partial copy, including the temp file, before rethrowing; the caller
            // never receives it.
            await scratch.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Creates a new seekable storage location.
    /// Decides to use memory or temp file based on estimated size vs scratch limit.
    /// Caller must dispose the result to clean up temp files if used.
    /// </summary>
    /// <param name="estimatedSize">Expected data size hint.</param>
    /// <param name="token">Cancellation token used while checking the temp folder.</param>
    /// <returns>Wrapper with a seekable stream and info if disposal is needed.</returns>
    public static SeekableWrapper CreateSeekableScratch(long? estimatedSize, CancellationToken token)
    {
        // If small enough, use memory
        if (estimatedSize != null && estimatedSize >= 0)
        {
            // An estimate of 0 still uses memory, with a default growable MemoryStream, since a
            // zero capacity is not passed on.
            if (estimatedSize <= MAX_IN_MEMORY_SIZE_IN_BYTES)
            {
                // Cap initial capacity to max int for byte array limit
                int initialCap = (estimatedSize is > 0 and <= int.MaxValue) ? (int)estimatedSize.Value : 0;
                return new SeekableWrapper(
                    initialCap > 0 ? new MemoryStream(initialCap) : new MemoryStream(),
                    true);
            }
        }
        // Reached when estimatedSize is null, negative or above the in-memory limit.
        var path = Path.GetTempPath();
        
        // check that the temp folder has write access
        CheckForWriteAccess(path, token);
            
        // Use the existing utility method for consistency
        // It generates a unique name and makes the file disposable on close/dispose
        var tempFile = FileSystemUtil.GetRandomTempFileNameInFolder(path, "14", true);
        // If opening the FileStream fails, the generated name is deleted so no empty file remains.
        try
        {
            const int bufferSize = 81920;
            // CreateNew fails rather than reusing an existing file, and DeleteOnClose removes the
            // file once the wrapper disposes the stream.
            var fileOptions = new FileStreamOptions
            {
                Mode = FileMode.CreateNew,          // Guaranteed fresh, auto-deleted on close
                Access = FileAccess.ReadWrite,      // Support seek/read
                Share = FileShare.None,             // Exclusive to this process
                Options = FileOptions.DeleteOnClose | FileOptions.Asynchronous,  // Auto-cleanup + async
                BufferSize = bufferSize             // Good throughput for async copies
            };

            return new SeekableWrapper(
                new FileStream(tempFile, fileOptions),
                true);
        }
        catch
        {
            FileSystemUtil.DeleteTempFileIfExists(tempFile, true);
            throw;
        }
    }

    /// <summary>
    /// Writes and deletes a tiny file to check write perms.
    /// Throws if access is denied for some reason.
    /// </summary>
    /// <param name="folderPath">The temp folder path to test.</param>
    /// <param name="token">Cancellation token checked after the probe write.</param>
    /// <exception cref="InvalidOperationException">Folder not writable.</exception>
    private static void CheckForWriteAccess(string folderPath, CancellationToken token)
    {
        // A fresh GUID name keeps the probe from colliding with other files or concurrent probes.
        string testFile = Path.Combine(folderPath, $"probe_{Guid.NewGuid()}.tmp");
        try
        {
            var options = new FileStreamOptions
            {
                Mode = FileMode.CreateNew,      // Prevents overwriting any real file
                Access = FileAccess.ReadWrite,  // Test read + write access
                Share = FileShare.None,         // Exclusive to this test
                Options = FileOptions.DeleteOnClose | FileOptions.Asynchronous,  // Secure atomic cleanup
                BufferSize = 1                  // Writes only 1 byte - minimal I/O
            };

            using (var ms = new FileStream(testFile, options))
            {
                // Creating the file alone may succeed where writing does not, so one byte is
                // actually written.
                ms.Write(new byte[1], 0, 1);  // 1-byte probe to confirm FS rejects ACL-denied dirs
                // Cancellation surfaces here as OperationCanceledException, which the catch below
                // wraps in InvalidOperationException.
                token.ThrowIfCancellationRequested();
            }
            // If we get here, write permission is confirmed
            if (File.Exists(testFile))
            {
                File.Delete(testFile);
            }
        }
        catch (Exception ex)
        {
            // Any failure, including cancellation or a failed delete, is reported as an unwritable
            // folder with the original exception kept as the inner exception.
            var msg = $"Temp folder {folderPath} is not writable.";
            throw new InvalidOperationException(msg, ex);
        }
    }
}
