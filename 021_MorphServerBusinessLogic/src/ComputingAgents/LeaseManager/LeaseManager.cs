/*
 * Tracks leases on computing agents so that an agent marked for removal is dropped, and
 * ResourceRemoved raised, only once no lease holds it. Each agent has one ResourceState in a
 * concurrent dictionary, guarded by that state's own lock. The state holds a single short-lease
 * flag, refreshed by each TryAcquireShortLease, which lapses five minutes after the last refresh.
 * It also holds a set of long leases, each expiring 24 hours after acquisition or the last Renew.
 * A timer pass every 30 seconds clears lapsed short flags, disposes expired long leases and
 * removes marked agents left without leases. Releasing a long lease runs the same removal check.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.FSLogic.Interfaces;
using ITimer = Morph.Server.FSLogic.Interfaces.ITimer;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;

public class LeaseManager<T> : ILeaseManager<T>
    where T : IComputingAgent
{
    /// <summary>
    /// Keyed by the agent's own equality. GetOrAdd creates a state the first time any lease is
    /// asked for, so an agent removed earlier comes back as a fresh, unmarked entry.
    /// </summary>
    private readonly ConcurrentDictionary<T, ResourceState> _resources = new();

    private readonly TimeSpan _shortLeaseTimeout = TimeSpan.FromMinutes(5);
    private readonly TimeSpan _longLeaseTimeout = TimeSpan.FromHours(24);

    private readonly ITimer _cleanupTimer;
    private readonly IDateTimeProvider _dateTimeProvider;

    private readonly TimeSpan _cleanupInterval = TimeSpan.FromSeconds(30);

    public event EventHandler<T>? ResourceRemoved;

    public LeaseManager (ITimerFactory timerFactory, IDateTimeProvider dateTimeProvider)
    {
        // The cleanup callback first runs one interval (30 s) after construction, then every 30 s
        // after that.
        _cleanupTimer = timerFactory.CreateTimer (CleanupExpiredLeases, null, _cleanupInterval, _cleanupInterval);
        _dateTimeProvider = dateTimeProvider;
    }

    /// <summary>
    /// Counts agents that have a state entry, not individual leases.
    /// </summary>
    public int ResourcesLeasesCount => _resources.Count;

    public bool TryAcquireShortLease(T resource)
    {
        ThrowIfDisposed();

        var state = _resources.GetOrAdd (resource, _ => new ());

        // This unlocked check answers fast for a marked agent. It is repeated under the lock,
        // because MarkForRemoval may set the flag in between.
        if (state.MarkedForRemoval)
        {
            return false;
        }

        if (!state.HasShortLeases)
        {
            lock (state.Lock)
            {
                if (state.MarkedForRemoval)
                {
                    return false;
                }

                state.HasShortLeases = true;
                // Only the latest grant time is kept, so all short leases on an agent lapse
                // together. With grants at t and t+4 min, the flag stays set until the first
                // cleanup pass at or after t+9 min.
                state.LastShortLeaseTime = _dateTimeProvider.UtcNow;
            }
        }
        else
        {
            // Refreshed under the lock so a cleanup pass cannot clear the flag between the check
            // above and this refresh.
            lock (state.Lock)
            {
                if (state.MarkedForRemoval)
                {
                    return false;
                }

                state.HasShortLeases = true;
                state.LastShortLeaseTime = _dateTimeProvider.UtcNow;
            }
        }

        return true;
    }

    public ILongLease<T> AcquireLongLease(T resource)
    {
        ThrowIfDisposed();

        var state = _resources.GetOrAdd (resource, _ => new ());

        lock (state.Lock)
        {
            // Unlike a short lease, a long lease is granted even when the agent is marked. The
            // marked agent then stays tracked until this lease is released or expires.
            var longLease = new LongLease (this, resource, _dateTimeProvider.UtcNow.Add (_longLeaseTimeout));
            state.LongLeases.TryAdd (longLease, null);

            return longLease;
        }
    }

    public void MarkForRemoval(T resource)
    {
        ThrowIfDisposed();

        // An agent with no entry holds no leases, so the event is raised at once with nothing to
        // remove.
        if (!_resources.TryGetValue (resource, out var state))
        {
            OnResourceRemoved (resource);
            return;
        }

        lock (state.Lock)
        {
            // A repeated mark is ignored, so this path raises the event at most once per entry.
            if (state.MarkedForRemoval)
            {
                return;
            }

            state.MarkedForRemoval = true;

            // While leases are still held, removal is left to ReleaseLongLease or the cleanup pass
            // through CheckAndRemoveResource.
            if (!state.HasAnyLeases && _resources.TryRemove (resource, out _))
            {
                OnResourceRemoved (resource);
            }
        }
    }

    public class LongLease : ILongLease<T>, ILeasedTriggerWorker
    {
        private readonly LeaseManager<T> _manager;

        private long _disposed;

        public LongLease (LeaseManager<T> manager, T resource, DateTime expirationTime)
        {
            _manager = manager;
            Resource = resource;
            ExpirationTime = expirationTime;
        }

        public T Resource { get; }

        public DateTime ExpirationTime { get; private set; }

        public Guid AgentInstanceId => Resource.AgentInstanceId;

        public Guid RunAsAccountId => Resource.RunAsAccountId;

        public void Renew()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException ("LongLease already disposed");
            }

            _manager.RenewLongLease (this);
        }

        public void Dispose()
        {
            // Exchange makes the release happen once, even when the owner and a cleanup pass both
            // dispose the lease.
            if (Interlocked.Exchange (ref _disposed, 1) == 0)
            {
                _manager.ReleaseLongLease (this);
            }
        }

        internal bool IsDisposed => Interlocked.Read (ref _disposed) == 1;

        internal void SetExpirationTime(DateTime expirationTime)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException ("LongLease already disposed");
            }

            ExpirationTime = expirationTime;
        }
    }

    /// <summary>
    /// Does nothing if the agent has no entry. Otherwise it drops the lease and, under the agent's
    /// lock, removes a marked agent that has no leases left.
    /// </summary>
    public virtual void ReleaseLongLease(ILongLease<T> lease)
    {
        if (_resources.TryGetValue (lease.Resource, out var state))
        {
            lock (state.Lock)
            {
                state.LongLeases.TryRemove (lease, out _);
                CheckAndRemoveResource (lease.Resource, state);
            }
        }
    }

    private void RenewLongLease(LongLease lease)
    {
        if (_resources.TryGetValue (lease.Resource, out var state))
        {
            lock (state.Lock)
            {
                // SetExpirationTime throws if the lease was disposed in the meantime, for example
                // by a cleanup pass that found it expired. A renewal for an agent without an entry
                // is skipped.
                lease.SetExpirationTime (_dateTimeProvider.UtcNow.Add (_longLeaseTimeout));
            }
        }
    }

    private void CleanupExpiredLeases(object? state)
    {
        // Skip processing if already disposed
        if (Interlocked.Read (ref _disposed) == 1)
            return;

        // The timer is held off for the whole pass so passes do not overlap. It is restarted in
        // finally unless the manager was disposed meanwhile.
        _cleanupTimer.TurnOff();

        try
        {
            var now = _dateTimeProvider.UtcNow;
            // Works on a snapshot, so entries can be added or removed while the pass runs.
            var resourcesToCheck = _resources.ToList();

            foreach (var item in resourcesToCheck)
            {
                // Early exit if manager is disposed
                if (Interlocked.Read (ref _disposed) == 1)
                    return;

                var resource = item.Key;
                var resourceState = item.Value;

                // Expired leases are picked outside the lock. Disposing one calls
                // ReleaseLongLease, which takes the same lock again; Monitor allows this on the
                // same thread.
                var expiredLongLeases = resourceState.LongLeases
                    .Where (lease => lease.Key.ExpirationTime <= now)
                    .ToList();

                if (expiredLongLeases.Count > 0)
                {
                    lock (resourceState.Lock)
                    {
                        foreach (var expiredLease in expiredLongLeases)
                        {
                            expiredLease.Key.Dispose();
                        }

                        if (resourceState.HasShortLeases)
                        {
                            // For example, with the last short grant at t, the flag is cleared by
                            // the first pass at or after t+5 min, up to about 30 s later.
                            if (resourceState.LastShortLeaseTime.Add (_shortLeaseTimeout) <= now)
                            {
                                resourceState.HasShortLeases = false;
                            }
                        }

                        CheckAndRemoveResource (resource, resourceState);
                    }
                }
                else
                {
                    lock (resourceState.Lock)
                    {
                        if (resourceState.HasShortLeases)
                        {
                            if (resourceState.LastShortLeaseTime.Add (_shortLeaseTimeout) <= now)
                            {
                                resourceState.HasShortLeases = false;
                            }
                        }

                        CheckAndRemoveResource (resource, resourceState);
                    }
                }
            }
        }
        finally
        {
            if (Interlocked.Read (ref _disposed) == 0)
            {
                _cleanupTimer.Change (_cleanupInterval, _cleanupInterval);
            }
        }
    }

    private void CheckAndRemoveResource(T resource, ResourceState state)
    {
        // Removal needs both the mark and no leases. Only the caller whose TryRemove succeeds
        // raises the event for this entry.
        if (state.MarkedForRemoval && !state.HasAnyLeases)
        {
            if (_resources.TryRemove (resource, out _))
            {
                OnResourceRemoved (resource);
            }
        }
    }

    protected virtual void OnResourceRemoved(T resource)
    {
        // Handlers run on whichever thread removed the entry, often the timer thread. They also
        // run while that agent's lock is held, except when MarkForRemoval finds no entry.
        ResourceRemoved?.Invoke (this, resource);
    }

    private class ResourceState
    {
        public bool HasShortLeases { get; set; }

        public DateTime LastShortLeaseTime { get; set; }

        public bool MarkedForRemoval { get; set; }

        /// <summary>
        /// Expiry is not checked here: a lapsed short flag or an expired long lease still counts
        /// until a cleanup pass clears it.
        /// </summary>
        public bool HasAnyLeases => HasShortLeases || LongLeases.Count > 0;

        public ConcurrentDictionary<ILongLease<T>, object?> LongLeases { get; } = new();

        public object Lock { get; } = new();
    }

    private void ThrowIfDisposed()
    {
        if (Interlocked.Read (ref _disposed) == 1)
        {
            throw new ObjectDisposedException (nameof (LeaseManager<T>));
        }
    }

    /// <summary>
    /// 0 while live and 1 after Dispose; read and written only through Interlocked.
    /// </summary>
    private long _disposed;

    public void Dispose()
    {
        // Only the first Dispose stops the timer. Tracked entries stay, and no ResourceRemoved
        // events are raised for them.
        if (Interlocked.Exchange (ref _disposed, 1) == 0)
        {
            _cleanupTimer.Dispose();
        }
    }

    internal bool IsDisposed => Interlocked.Read (ref _disposed) == 1;
}
