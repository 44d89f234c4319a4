using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStates;
using System.Collections.Concurrent;

namespace Morph.CSContracts.MutableStateProvider;

/// <summary>
/// IRuntimeContext for distributed execution that provides cached data during parallel processing.
/// </summary>
public class DetachedMutableStateProvider : MutableStateProviderBase
{
    /// <summary>
    /// Cached states keyed by their composite key.
    /// </summary>
    readonly ConcurrentDictionary<MutableStateCompositeKey, MutableState> cache = new ();
    /// <summary>
    /// Synchronization semaphore to protect write operations from concurrent ForeachParallel threads
    /// Ensures thread-safe state updates during parallel pipeline execution.
    /// </summary>
    readonly SemaphoreSlim writerLock = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Initializes a new DetachedMutableStateProvider with optional existing states.
    /// </summary>
    /// <param name="existingStates">Existing mutable states to populate the provider with, or null for empty provider.</param>
    protected DetachedMutableStateProvider(MutableStateSnapshot existingStates)
    {
        // A null snapshot gives an empty provider. New() depends on this path.
        if (existingStates == null)
        {
            return;
        }

        foreach (var existingState in existingStates)
        {
            //Note: NULL can happen when the commit has been deleted in an overlapping run or is otherwise unavailable
            if (existingState.Value != null)
            {
                // Assigning through the indexer overwrites, so if a key repeats in the snapshot,
                // the last value seen is kept.
                this.cache[existingState.Key] = existingState.Value?.Clone();
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether the state cache is empty.
    /// </summary>
    public bool IsEmpty => this.cache.IsEmpty;

    /// <summary>
    /// Detaches mutable state from source provider by creating a cached copy.
    /// Creates an in-memory copy of all state data from the source provider for parallel execution.
    /// </summary>
    /// <param name="source">Source provider to detach from.</param>
    /// <param name="connectorId">Connector ID to detach data for.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>DetachedMutableStateProvider with cached data.</returns>
    public static async Task<MutableStateProviderBase> DetachFrom(MutableStateProviderBase source, Guid connectorId, CancellationToken token)
    {
        // An already detached provider is handed back as is, not copied again, so callers of both
        // share one cache.
        if (source is DetachedMutableStateProvider)
        {
            return source;
        }

        // A source that cannot be detached is also returned unchanged, and the caller then works
        // on the source directly.
        if (!source.CanBeDetached)
        {
            return source;
        }

        // The snapshot is read once. Changes made to the source after this point are not seen by
        // the detached copy.
        var snapshot = await source.GetStatesSnapshot(connectorId, token);
        return new DetachedMutableStateProvider(snapshot);
    }

    /// <summary>
    /// Creates a new empty DetachedMutableStateProvider.
    /// </summary>
    /// <returns>New empty DetachedMutableStateProvider instance.</returns>
    public static DetachedMutableStateProvider New()
    {
        return new DetachedMutableStateProvider(null);
    }

    /// <summary>
    /// Initializes the detached provider - always returns false for detached providers.
    /// </summary>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Always returns false for detached providers.</returns>
    public override Task<bool> Initialize(CancellationToken token)
    {
        return Task.FromResult(false);
    }

    /// <summary>
    /// Gets a mutable state of the specified type from the detached cache.
    /// Retrieves cached state from the in-memory cache created during detachment.
    /// </summary>
    /// <typeparam name="TMutableState">Type implementing IMutableState interface.</typeparam>
    /// <param name="connectorId">Connector Id where the state exists.</param>
    /// <param name="dynamicId">The dynamic ID of the state (if the connector supports it).</param>
    /// <param name="allowCache">Include cached information from previous calls if that is available</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Clone of IntegrationState, or null if state doesn't exist.</returns>
    public override Task<TMutableState?> GetState<TMutableState>(Guid connectorId, string? dynamicId, bool allowCache, CancellationToken token) where TMutableState : class
    {
        Loggers.MutableState.Verbose("GetState {connectorId} {typeName} with dynamic id {dynamicId}", LogTools.ObfuscateIfVerbose(connectorId), LogTools.ObfuscateIfVerbose(typeof(TMutableState).Name), LogTools.ObfuscateIfVerbose(dynamicId));

        // The key combines the state type with connectorId and dynamicId. A missing key returns
        // default(TMutableState).
        if (!this.cache.TryGetValue(MutableStateCompositeKey.ForMutableStateType<TMutableState>(connectorId, dynamicId), out var mutableState))
        {
            return Task.FromResult(default(TMutableState));
        }

        // The as cast gives null when the stored state is not a TMutableState, so a type mismatch
        // looks the same as a missing state.
        return Task.FromResult(mutableState?.Clone() as TMutableState);
    }


    /// <summary>
    /// Gets a mutable state by type ID from the detached cache.
    /// Retrieves cached state from the in-memory cache created during detachment.
    /// </summary>
    /// <param name="connectorId">Connector ID where the state exists.</param>
    /// <param name="typeId">Type ID of the state to retrieve.</param>
    /// <param name="dynamicId">Dynamic ID of the state (if connector supports it).</param>
    /// <param name="allowCache">Whether to allow cached information from previous calls.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Cloned MutableState or null if not found.</returns>
    public override Task<MutableState?> GetState(Guid connectorId, string typeId, string? dynamicId, bool allowCache, CancellationToken token)
    {
        // Checked before logging and before building the key, so a null typeId fails with
        // ArgumentNullException here.
        ArgumentNullException.ThrowIfNull(typeId);
        Loggers.MutableState.Verbose("GetState {connectorId} {typeId} with dynamic id {dynamicId}", LogTools.ObfuscateIfVerbose(connectorId), LogTools.ObfuscateIfVerbose(typeId), LogTools.ObfuscateIfVerbose(dynamicId));

        if (!this.cache.TryGetValue(MutableStateCompositeKey.ForTypeId(connectorId, typeId, dynamicId), out var mutableState))
        {
            return Task.FromResult<MutableState?>(null);
        }

        return Task.FromResult<MutableState?>(mutableState.Clone());
    }

    /// <summary>
    /// Gets multiple states by their dynamic IDs from the detached cache.
    /// Retrieves multiple cached states efficiently from the in-memory cache.
    /// </summary>
    /// <typeparam name="TMutableState">Type implementing IMutableState interface.</typeparam>
    /// <param name="connectorId">Connector ID where the states exist.</param>
    /// <param name="dynamicIds">Array of dynamic IDs to retrieve.</param>
    /// <param name="allowCache">Whether to allow cached information from previous calls.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>List of tuples containing dynamic ID and found state clone.</returns>
    public override Task<List<Tuple<string, TMutableState?>>> GetStates<TMutableState>(Guid connectorId, string[] dynamicIds,
        bool allowCache, CancellationToken token) where TMutableState : class
    {
        // There is one entry per requested id, in input order. Repeated ids repeat their entry,
        // and missing ids are paired with default(TMutableState).
        var states = new List<Tuple<string, TMutableState?>>(dynamicIds.Length);
        foreach (var dynamicId in dynamicIds)
        {
            if(!this.cache.TryGetValue(MutableStateCompositeKey.ForMutableStateType<TMutableState>(connectorId, dynamicId), out var mutableState))
            {
                states.Add(Tuple.Create<string, TMutableState?>(dynamicId, default(TMutableState)));
            }
            else
            {
                states.Add(Tuple.Create(dynamicId, (mutableState?.Clone() as TMutableState)));
            }
        }

        return Task.FromResult(states);
    }

    /// <summary>
    /// Deletes all states from the detached cache (connector-specific).
    /// Removes all entries from the in-memory cache for the specified connector.
    /// </summary>
    /// <param name="connectorId">Connector ID to filter states.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Number of deleted states.</returns>
    public override Task<long> DeleteStates(Guid connectorId, CancellationToken token)
    {
        Loggers.MutableState.Verbose("DeleteStates {connectorId}", LogTools.ObfuscateIfVerbose(connectorId));

        // Lazy: the filter runs while LongCount removes entries, which ConcurrentDictionary
        // enumeration tolerates. Only removals that succeed are counted, so an entry another
        // thread removed first does not add to the total.
        var statesToDelete = this.cache.Where(kvp => kvp.Key.ConnectorId == connectorId);
        var deletedCount = statesToDelete.LongCount(kvp => this.cache.TryRemove(kvp.Key, out _));
        return Task.FromResult(deletedCount);
    }

    /// <summary>
    /// Deletes a single state from the detached cache by its composite key.
    /// Removes the state from in-memory cache during parallel execution.
    /// </summary>
    /// <param name="stateKey">Composite key identifying the state to delete.</param>
    /// <param name="softDelete">Whether to soft-delete the entry or hard-delete it.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Number of deleted states (0 or 1).</returns>
    public override Task<long> DeleteState(MutableStateCompositeKey stateKey, bool softDelete, CancellationToken token)
    {
        Loggers.MutableState.Verbose("DeleteState {stateKey} {softDelete}", LogTools.ObfuscateIfVerbose(stateKey.ToString()), softDelete);

        // Soft and hard deletes both remove the cache entry here. The result is 1 only when this
        // call did the removal.
        if (!this.cache.TryRemove(stateKey, out var mutableState))
        {
            return Task.FromResult(0L);
        }

        return Task.FromResult(1L);
    }

    /// <summary>
    /// Gets a list of states in the detached cache for a specific connector and type.
    /// Retrieves paginated states from the in-memory cache with filtering support.
    /// </summary>
    /// <param name="connectorId">Connector ID to filter states.</param>
    /// <param name="typeId">Type ID to filter states.</param>
    /// <param name="dynamicIdPrefix">Dynamic ID prefix to filter states. Empty prefix matches all.</param>
    /// <returns>Tuple containing the states list and a flag indicating if more records exist.</returns>
    protected override Task<(List<Tuple<MutableStateCompositeKey, MutableState>>, bool)> GetStatesListPage(Guid connectorId,
        string typeId, string dynamicIdPrefix, int startOffset, int maxCount, CancellationToken token)
    {
        dynamicIdPrefix = dynamicIdPrefix ?? string.Empty; // Allow empty prefixes to match all dynamic IDs

        // Collect states from the cache that match the filters
        var states = new List<Tuple<MutableStateCompositeKey, MutableState>>(maxCount / 2);
        // Skip is applied after filtering, so startOffset counts matching entries only. typeId is
        // matched as a prefix of StaticTypeId.
        bool additionalRecords = false;

        foreach (var stateEntry in this.cache
                     .Where(kvp => kvp.Key.ConnectorId == connectorId &&
                                   kvp.Key.StaticTypeId.StartsWith(typeId) &&
                                   kvp.Key.DynamicId.StartsWith(dynamicIdPrefix))
                     .Skip(startOffset))
        {
            // The check comes before the add, so the loop reads one match past maxCount to learn
            // whether more exist. Example: 5 matches, offset 0, maxCount 3 gives 3 states and
            // true. With maxCount 5 it gives 5 states and false.
            if (states.Count >= maxCount)
            {
                additionalRecords = true;
                break;
            }

            // Unlike the GetState methods, this returns the cached instances themselves, not
            // clones.
            states.Add(Tuple.Create(stateEntry.Key, stateEntry.Value));
        }

        return Task.FromResult((states, additionalRecords));
    }

    /// <summary>
    /// Sets a mutable state in the detached cache with protection against concurrent writes.
    /// Uses thread-safe semaphore locking to allow safe concurrent updates for parallel processing.
    /// </summary>
    /// <param name="state">Mutable state to set.</param>
    /// <param name="connectorId">Connector ID where the state should be stored.</param>
    /// <param name="dynamicId">Dynamic ID override (if connector supports it).</param>
    /// <param name="overwriteBehavior">Behavior when state already exists.</param>
    /// <param name="token">Cancellation token.</param>
    /// <param name="updateStrategy">Strategy for updating existing states in parallel scenarios.</param>
    /// <returns>MutableState clone if saved successfully, null if skipped.</returns>
    public override async Task<MutableState?> SetState(MutableState state, Guid connectorId, string? dynamicId, OverwriteBehavior overwriteBehavior, CancellationToken token, UpdateStrategy updateStrategy = UpdateStrategy.OnlyIfNewer)
    {
        // A null state is a no-op that returns null before the lock is taken.
        if (state == null)
        {
            return null;
        }

        // Use proper async lock to protect concurrent writes during parallel processing
        await this.writerLock.WaitAsync(token);

        // The wait sits outside the try, so a wait cancelled through token never reaches the
        // Release in finally.
        try
        {
            Loggers.MutableState.Verbose("Setting connector state for connector {connectorId} type {stateType} dynamic id {dynamicId} behavior {behavior} strategy {strategy}",
                LogTools.ObfuscateIfVerbose(connectorId), LogTools.ObfuscateIfVerbose(state.GetType().Name),
                LogTools.ObfuscateIfVerbose(dynamicId),
                overwriteBehavior, updateStrategy);

            // The new row version is set on the clone, not on the caller's state.
            var clonedState = state.Clone();
            clonedState.RowVersion = MutableStateRowVersion.New();

            // An existing entry is always replaced by the clone. overwriteBehavior and
            // updateStrategy only appear in the log. The returned object is the instance now held
            // in the cache.
            return this.cache.AddOrUpdate(MutableStateCompositeKey.ForMutableState(state, connectorId, dynamicId), clonedState, (existingKey, existingState) => clonedState);
        }
        finally
        {
            writerLock.Release();
        }
    }

    /// <summary>
    /// Gets a snapshot of all states in the detached cache dynamic ids for a specific connector.
    /// Retrieves a complete snapshot of mutable state data from the in-memory cache for the specified connector.
    /// </summary>
    /// <param name="connectorId">Connector ID to filter states.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>MutableStateSnapshot containing all cached data for the specified connector.</returns>
    public override async Task<MutableStateSnapshot> GetStatesSnapshot(Guid connectorId, CancellationToken token)
    {
        // Use proper async lock to protect concurrent writes during parallel processing
        await this.writerLock.WaitAsync(token);

        try
        {
            // Convert the dynamic ID cache to MutableStateSnapshot format
            var snapshot = new MutableStateSnapshot(connectorId);
            // Built under the writer lock so that the snapshot never interleaves with a SetState
            // or a Merge on this provider.
            foreach (var stateEntry in this.cache.Where(kvp => kvp.Key.ConnectorId == connectorId))
            {
                snapshot[stateEntry.Key] = stateEntry.Value?.Clone();
            }

            return snapshot;
        }
        finally
        {
            this.writerLock.Release();
        }
    }

    /// <summary>
    /// Gets whether this DetachedMutableStateProvider can be merged - always returns true.
    /// </summary>
    public override bool CanBeMerged => true;

    /// <summary>
    /// Gets whether this provider can be detached - always returns false for already detached providers.
    /// </summary>
    public override bool CanBeDetached => false;

    /// <summary>
    /// Gets whether this provider is available for use - always returns true for detached providers.
    /// </summary>
    public override bool IsAvailable => true;

    /// <summary>
    /// Merges all cached states from this detached provider into the target provider.
    /// Writes all cached data to the target provider preserving thread-safe operations.
    /// </summary>
    /// <param name="targetProvider">Target provider to merge cached states into.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>Target provider with merged cached states.</returns>
    public override async Task<MutableStateProviderBase> Merge(MutableStateProviderBase? targetProvider, CancellationToken token)
    {
        if (targetProvider == null)
        {
            throw new ArgumentNullException(nameof(targetProvider));
        }

        // Merging into itself returns null and leaves the cache untouched.
        if (object.Equals(this, targetProvider))
        {
            return null;
        }

        // Use proper async lock to protect concurrent writes during parallel processing
        await this.writerLock.WaitAsync(token);

        // Records every entry taken out of the cache, so that a failure part way through can put
        // them back.
        var deleteWhenProcessed = new List<Tuple<MutableStateCompositeKey, MutableState>>();
        try
        {
            // Write all cached states back to the source provider
            foreach (var state in cache)
            {
                // An entry goes into the rollback list only when this call actually removed it.
                if (this.cache.TryRemove(state.Key, out var mutableState))
                {
                    deleteWhenProcessed.Add(Tuple.Create(state.Key, state.Value));
                    // Each write goes through the target's own SetState with Overwrite. The target
                    // applies its default update strategy.
                    await targetProvider.SetState(mutableState, state.Key.ConnectorId, state.Key.DynamicId, OverwriteBehavior.Overwrite, token);
                }
            }

            return targetProvider;
        }
        catch (Exception ex)
        {
            // Rollback any write operations from deleteWhenProcessed in the cache
            foreach (var (compositeKey, mutableState) in deleteWhenProcessed)
            {
                // Every removed entry is restored, including those already written to the target.
                // If a key was re-added in the meantime, the existing value is kept.
                this.cache.AddOrUpdate(compositeKey, mutableState,
                    (existingKey, existingState) => existingState);
            }

            // A bare throw keeps the original stack trace.
            throw; // Re-throw the original exception
        }
        finally
        {
            // Released only after any rollback has finished, so no other writer sees a
            // half-restored cache.
            this.writerLock.Release();
        }
    }
}
