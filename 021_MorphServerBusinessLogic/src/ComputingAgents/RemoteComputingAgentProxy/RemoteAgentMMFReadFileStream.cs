/*
 * Exposes a file held open by a remote agent as a forward-only, read-only Stream, reading its
 * bytes through a named Windows memory-mapped file. The constructor asks the ICanInteractViaMMF
 * peer to open the path and gets back a handle carrying the mapping name and file size. It then
 * opens that mapping for reading. Read walks the mapping through successive views of at most 256
 * KiB. Dispose, the finalizer and a failed constructor all go through CleanupCore, and a dispose
 * flag makes sure that cleanup runs once.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.Versioning;
using System.Threading;
using Morph.AgentContracts.RPCModels;
using Morph.CSContracts.Logging;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy;

/// <summary>
/// Stream for reading remote file contents via a memory-mapped file
/// </summary>
[SupportedOSPlatform("windows")]
public class RemoteAgentMMFReadFileStream : Stream
{
    private MMFFileHandleDto? _mmfFileHandle;
    
    private ICanInteractViaMMF? _canInteractViaMmf;
    
    // resource cleanup support
    private int _disposeState;
    
    // MMF read stream implementation
    private readonly long _mmfMaxViewSize = 262144; // 256 kb
    private long _mmfViewStreamBaseOffset;
    /// <summary>
    /// Opened in the constructor only when the file is non-empty, so a null mapping with a zero
    /// size means an empty stream rather than a failure.
    /// </summary>
    private MemoryMappedFile? _mmf;
    private MemoryMappedViewStream? _viewStream;
    private long _mmfCurrentViewSize;
    private long _position;

    /// <summary>
    /// The peer argument is checked before any remote call. If opening the remote file or the
    /// mapping throws, the stream is marked disposed and cleaned up, and the exception is rethrown
    /// to the caller.
    /// </summary>
    public RemoteAgentMMFReadFileStream(string filePath, ICanInteractViaMMF canInteractViaMmf)
    {
        _canInteractViaMmf = canInteractViaMmf ?? throw new ArgumentNullException(nameof(canInteractViaMmf));
        
        try
        {
            _mmfFileHandle = _canInteractViaMmf.OpenRead(filePath);

            if (_mmfFileHandle.FileSize > 0)
            {
                _mmf = MemoryMappedFile.OpenExisting(_mmfFileHandle.HandleId, MemoryMappedFileRights.Read);
            }
        }
        catch (Exception ex)
        {
            Loggers.WebConsole.Error(ex, "RemoteAgentMMFReadFileStream: Error initializing MMF stream for file '{filePath}'", filePath);
            // The stream is marked disposed before cleanup, so the finalizer's later call to
            // Dispose returns at once instead of repeating the cleanup.
            System.Threading.Interlocked.Exchange(ref _disposeState, 1);
            // Cleanup partially initialized resources
            CleanupCore(true);
            throw;
        }
    }

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;

    public override long Length
    {
        get
        {
            ThrowIfDisposed();
            return _mmfFileHandle?.FileSize ?? 0;
        }
    }

    public override long Position
    {
        get
        {
            ThrowIfDisposed();
            return _position;
        }
        set => throw new NotSupportedException("Seek is not supported");
    }

    private void ThrowIfDisposed()
    {
        if (Volatile.Read(ref _disposeState) != 0)
        {
            throw new ObjectDisposedException(GetType().FullName);
        }
    }
    
    public override void Flush() => throw new NotImplementedException();
    
    /// <summary>
    /// Copies at most count bytes and crosses at most one view boundary per call. At a boundary or
    /// the file end it may return fewer bytes than asked, and it returns 0 once the whole file is
    /// read. Example: FileSize is 300000, count is 81920 and the position is 245760. The view [0,
    /// 262144) yields 16384 bytes and is then exhausted. A new view [262144, 300000) of 37856 bytes
    /// is mapped and the rest of the request is read from it, so the call returns up to 54240
    /// bytes.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count)
    {
        ThrowIfDisposed();

        // A missing handle, or a non-empty file with no mapping, means initialisation did not
        // complete, so this is an error rather than end of stream.
        if (_mmfFileHandle == null || (_mmf == null && _mmfFileHandle is { FileSize: > 0 }))
        {
            throw new IOException("MemoryMappedFile was not properly initialized.");
        }

        if (_mmf == null || _mmfFileHandle == null || _position >= _mmfFileHandle.FileSize)
        {
            return 0;
        }

        try
        {
            if (_viewStream == null)
            {
                _mmfCurrentViewSize = Math.Min(_mmfMaxViewSize,  _mmfFileHandle.FileSize - _mmfViewStreamBaseOffset);
                _viewStream = _mmf.CreateViewStream(_mmfViewStreamBaseOffset, _mmfCurrentViewSize, MemoryMappedFileAccess.Read);
            }

            var readFromCurrentView = (int)Math.Min(count, _mmfViewStreamBaseOffset + _mmfCurrentViewSize - _position);
            var bytesRead = readFromCurrentView > 0 ? _viewStream.Read(buffer, offset, readFromCurrentView) : 0;
            _position += bytesRead;

            if (_position == _mmfFileHandle.FileSize || bytesRead == count)
            {
                return bytesRead;
            }

            // The view is swapped for the next one only when it is fully consumed. A short read
            // inside a view is returned as is.
            if (_position == _mmfViewStreamBaseOffset + _mmfCurrentViewSize)
            {
                _viewStream.Dispose();

                _mmfViewStreamBaseOffset += _mmfCurrentViewSize;
                _mmfCurrentViewSize = Math.Min(_mmfMaxViewSize,  _mmfFileHandle.FileSize - _mmfViewStreamBaseOffset);
                _viewStream = _mmf.CreateViewStream(_mmfViewStreamBaseOffset, _mmfCurrentViewSize, MemoryMappedFileAccess.Read);

                var bytesToRead = count - bytesRead;
                var bytesReadAfterRecreate = _viewStream.Read(buffer, offset + bytesRead, bytesToRead);
                var totalBytesRead = bytesRead + bytesReadAfterRecreate;

                _position += bytesReadAfterRecreate;

                return totalBytesRead;
            }

            return bytesRead;
        }
        catch (ObjectDisposedException)
        {
            // A view or mapping disposed by a concurrent Dispose is reported as this stream's own
            // disposed exception.
            throw new ObjectDisposedException(GetType().FullName);
        }
    }
    
    public override long Seek(long offset, SeekOrigin origin) => throw new NotImplementedException();
    
    public override void SetLength(long value) => throw new NotImplementedException();
    
    public override void Write(byte[] buffer, int offset, int count) => throw new NotImplementedException();

    protected override void Dispose(bool disposing)
    {
        // Atomically transition to disposed state to avoid concurrent double-dispose
        if (System.Threading.Interlocked.Exchange(ref _disposeState, 1) != 0)
        {
            return;
        }

        // The finalizer passes false, so it releases the local view and mapping but never calls
        // the remote peer.
        CleanupCore(disposing);

        if (disposing)
        {
            GC.SuppressFinalize(this);
        }

        base.Dispose(disposing);
    }

    ~RemoteAgentMMFReadFileStream()
    {
        Dispose(false);
    }

    /// <summary>
    /// Each resource is taken out of its field with Interlocked.Exchange so it is disposed once.
    /// Each step logs and swallows its own error so the later steps still run.
    /// </summary>
    private void CleanupCore(bool notifyRemote)
    {
        var viewStream = Interlocked.Exchange(ref _viewStream, null);
        if (viewStream != null)
        {
            try
            {
                viewStream.Dispose();
            }
            catch (Exception ex)
            {
                Loggers.WebConsole.Error(ex, "RemoteAgentMMFReadFileStream: Error disposing MMF view stream");
            }
        }

        var mmf = Interlocked.Exchange(ref _mmf, null);
        if (mmf != null)
        {
            try
            {
                mmf.Dispose();
            }
            catch (Exception ex)
            {
                Loggers.WebConsole.Error(ex, "RemoteAgentMMFReadFileStream: Error disposing MMF");
            }
        }

        // The peer is told to close its file handle only on an explicit dispose or a failed
        // constructor, and only if OpenRead returned a handle.
        if (notifyRemote && _canInteractViaMmf != null && _mmfFileHandle != null)
        {
            try
            {
                _canInteractViaMmf.CloseFileHandle(_mmfFileHandle);
            }
            catch (Exception ex)
            {
                Loggers.WebConsole.Error(ex, "RemoteAgentMMFReadFileStream: Error notifying remote to close MMF handle");
            }
        }

        _canInteractViaMmf = null;
        _mmfFileHandle = null;
    }
}
