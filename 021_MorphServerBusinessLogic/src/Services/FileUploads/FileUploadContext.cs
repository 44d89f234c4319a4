/*
 * Tracks one upload session: named slots of files, an expiry time, and a status that moves from
 * Draft to Sealed or Failed. Status changes go through TryTransitionState or Fail, both under a
 * private lock. Seal first runs every slot's Prevalidate, so a slot that breaks its limits throws
 * and leaves the upload in Draft. ExpiresAt is pushed forward by ResetExpiration, and
 * CreateExpirationLock returns a handle that keeps IsExpired false while it is held and restarts
 * the expiry window when it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Morph.Server.BusinessLogic.Services.FileUploads;

public class FileUploadContext
{
    private readonly object _statusLock = new();
    /// <summary>
    /// Number of expiration locks not yet disposed; it is changed only through Interlocked, and any
    /// value above zero makes IsExpired false.
    /// </summary>
    private int _expirationLockCount;

    public string Id { get; set; } = null!;
    
    /// <summary>
    /// Name of the folder the files were uploaded to on the worker.
    /// </summary>
    public string WorkerUploadFolder { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public FileUploadStatus Status { get; private set; }
    public string? FailureReason { get; set; }

    public Dictionary<string, FileUploadSlot> Slots { get; set; } = new();

    private bool IsEditable => Status == FileUploadStatus.Draft;

    internal UploadConsumerDefinition? Consumer { get; set; }

    public void ResetExpiration(TimeSpan uploadExpireTime)
    {
        ExpiresAt = DateTime.UtcNow.Add(uploadExpireTime);
    }

    /// <summary>
    /// Both conditions must hold, so an upload whose ExpiresAt has already passed still reports not
    /// expired while a lock is outstanding.
    /// </summary>
    public bool IsExpired => DateTime.UtcNow >= ExpiresAt && _expirationLockCount == 0;

    public void Seal()
    {
        // Validate slots before committing to the sealed state
        foreach (var slot in Slots)
            slot.Value.Prevalidate();

        // Sealed is accepted as a start state, so sealing twice succeeds; a Failed upload throws
        // here.
        if (!TryTransitionState(FileUploadStatus.Sealed, FileUploadStatus.Draft, FileUploadStatus.Sealed))
            throw new InvalidOperationException("Upload should be in Draft or Sealed state to be sealed");
    }

    public void AssertEditable()
    {
        if (!IsEditable)
            throw new InvalidOperationException("Upload is already sealed and can't be modified");
    }

    public void AssertSealed()
    {
        if (IsEditable)
            throw new InvalidOperationException("Upload should be sealed to perform this operation");
    }

    public ulong GetTotalEstimatedSize()
    {
        // Files with no estimate add nothing, so an empty upload or one with no estimates returns
        // 0.
        ulong totalSize = 0;

        foreach (var slot in Slots)
        foreach (var file in slot.Value.Files.Values)
            if (file.EstimatedSize != null)
                totalSize += (ulong)file.EstimatedSize;

        return totalSize;
    }

    public bool TryTransitionState(FileUploadStatus transitionToState, params FileUploadStatus[] assertInState)
    {
        // This unlocked pre-check avoids taking the lock in the common failing case. The check is
        // repeated under the lock because Status can change between the two reads. An empty
        // assertInState allows the move from any state.
        if (assertInState.Length > 0 && !assertInState.Contains(Status))
            return false;

        lock (_statusLock)
        {
            if (assertInState.Length > 0 && !assertInState.Contains(Status))
                return false;

            Status = transitionToState;
            return true;
        }
    }

    /// <summary>
    /// This sets Status under the status lock. A repeat call keeps the first failure
    /// reason.
    /// </summary>
    public void Fail(string reason)
    {
        lock (_statusLock)
        {
            if (Status == FileUploadStatus.Failed)
                return;

            Status = FileUploadStatus.Failed;
            FailureReason = reason;
        }
    }

    /// <summary>
    /// Wrap the work in a using block: until it is disposed the upload can't expire, and disposal
    /// sets ExpiresAt to now plus expireExtensionTime.
    /// </summary>
    public IDisposable CreateExpirationLock(TimeSpan expireExtensionTime)
    {
        return new ExpirationLock(this, expireExtensionTime);
    }

    private class ExpirationLock : IDisposable
    {
        private readonly FileUploadContext _context;
        private readonly TimeSpan _uploadExpireTime;

        public ExpirationLock(FileUploadContext context, TimeSpan uploadExpireTime)
        {
            _context = context;
            _uploadExpireTime = uploadExpireTime;
            Interlocked.Increment(ref _context._expirationLockCount);
        }

        public void Dispose()
        {
            // Expiry is reset before the count drops, so when the last lock goes away IsExpired
            // already sees the new ExpiresAt.
            _context.ResetExpiration(_uploadExpireTime);
            Interlocked.Decrement(ref _context._expirationLockCount);
        }
    }
}
