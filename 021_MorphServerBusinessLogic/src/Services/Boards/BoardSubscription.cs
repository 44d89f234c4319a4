/*
 * Loads a board by its code, registers its metric and shared memory items in a shared tracker, and
 * turns value-change notices into batched board events for one subscription id. InitializeAsync
 * loads the board snapshot, stores the tracker and calls CreateSubscription, which registers keys
 * and fills two local caches. The Notify methods feed a debouncer whose flush callback,
 * BroadcastNotificationBlock, expands the notices through those caches, fetches current values and
 * sends one MetricValuesUpdated event stamped by the logical clock. RebuildAsync reloads the
 * board, swaps the registrations and resends the snapshot, and Dispose stops the debouncer and
 * removes this id's entries from the tracker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Util;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Boards.Metric;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.DataCatalog;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.Boards;

internal class BoardSubscription : IBoardSubscription
{
    private readonly InitiatorContext _initiatorContext;
    private readonly ISpaceCatalogMetricService _metricService;

    /// <summary>
    /// Keys passed to DebounceReduce are either a string key path or a Guid catalog id, so both
    /// kinds share one key space; a flush hands BroadcastNotificationBlock a dictionary with one
    /// entry per key.
    /// </summary>
    private readonly DebounceReducer<object, ToNotify>
        _metricDebouncer;

    private readonly ISpaceBoardsService _boardsService;

    private readonly INotificationsService _notificationsService;

    /// <summary>
    /// Assigned only in InitializeAsync, so CreateSubscription, which calls _map.Subscribe, must
    /// not run before initialization.
    /// </summary>
    private BoardEntitySubscriptionTracker _map = null!;
    private bool _isInitialized;
    private bool _isDisposed;
    /// <summary>
    /// Advanced only by GetNextLogicalClock; the first event sent carries 1.
    /// </summary>
    private long _logicalClock;

    private BoardEntity? _boardSnapshot;
    private IDisposable? _subscription;


    public IServerSpace Space { get; }

    public BoardSubscriptionId Id { get; }

    public string BoardCode { get; }
    public Guid? BoardId => _boardSnapshot?.Id;

    // caches maintenance
    private readonly ConcurrentDictionary<string, SharedMemorySectionItem>
        _sharedMemSectionItemCache = new();
    /// <summary>
    /// Both caches are filled in CreateSubscription. This one maps a resolved shared memory key to
    /// the metric items that read it, and the other maps a key to its shared memory section item;
    /// CollapseToEntities uses them to fan one update out to related entities.
    /// </summary>
    private readonly ConcurrentMultiValueDictionary<string, MetricSectionItem>
        _metricItemsCache = new();

    /// <summary>
    /// Completed by NotifyReady; TrySetResult makes repeated NotifyReady calls harmless.
    /// </summary>
    private readonly TaskCompletionSource<object> _readyTcs = new();

    public BoardSubscription(
        IServerSpace space,
        BoardSubscriptionId id,
        string boardCode,
        InitiatorContext initiatorContext,
        IServiceProvider serviceProvider)
    {
        _initiatorContext = initiatorContext;
        // BroadcastNotificationBlock is the flush callback that receives the reduced notices.
        _metricDebouncer = new DebounceReducer<object, ToNotify>(BroadcastNotificationBlock, 5000);
        BoardCode = boardCode;
        Space = space;
        Id = id;
        _metricService = serviceProvider.GetRequiredService<ISpaceCatalogMetricService>();
        _boardsService = serviceProvider.GetRequiredService<ISpaceBoardsService>();
        _notificationsService = serviceProvider.GetRequiredService<INotificationsService>();
    }


    /// <summary>
    /// Asynchronously initializes this instance with the specified subscription map and cancellation token.
    /// </summary>
    /// <remarks>
    /// This method sets up the necessary context and subscriptions required
    /// for the instance to work correctly.
    /// </remarks>
    /// <param name="subscriptionFanoutMap">The map containing subscription identifiers and their associated options.</param>
    /// <param name="token">A cancellation token that can be used to cancel the initialization process.</param>
    /// <exception cref="InvalidOperationException">Thrown when the board code is not provided or the board is not found.</exception>
    public async ValueTask InitializeAsync(BoardEntitySubscriptionTracker subscriptionFanoutMap, CancellationToken token)
    {
        // The flag is set before any await, so a second call returns at once even while the first
        // is still running, and a call that throws below still leaves the instance marked
        // initialized.
        if (_isInitialized)
            return;

        EnsureNotDisposed();
        _isInitialized = true;

        if (string.IsNullOrEmpty(BoardCode))
            throw new InvalidOperationException("Board code is not provided");

        _boardSnapshot = await _boardsService.GetBoardByCodeOrName(Space, BoardCode, _initiatorContext, token);

        if (_boardSnapshot == null)
            throw new InvalidOperationException("Board with code `" + BoardCode + "` not found");

        // Must be stored before CreateSubscription, which registers through this tracker.
        _map = subscriptionFanoutMap;
        _subscription = await CreateSubscription(token);
    }

    /// <summary>
    /// Acknowledges shared memory value update and effectuates subscription update
    /// </summary>
    /// <param name="space"></param>
    /// <param name="keyPath"></param>
    public void NotifySharedMemoryValueUpdated(IServerSpace space, string keyPath)
    {
        if (_isDisposed) return;

        // Keyed by the key path, so repeated updates to one path share one debouncer entry.
        _metricDebouncer.DebounceReduce(keyPath, new ToNotify.SharedMemoryValueUpdated(keyPath, space));
    }

    /// <summary>
    /// Acknowledges a metric value update and effectuates subscription update
    /// </summary>
    /// <param name="space"></param>
    /// <param name="sharedMemoryKey"></param>
    /// <param name="catalogEntityId"></param>
    public void NotifyMetricValueUpdated(IServerSpace space, string sharedMemoryKey, Guid catalogEntityId)
    {
        if (_isDisposed) return;

        // Keyed by the catalog id, separate from key-path entries even when the shared memory key
        // matches.
        _metricDebouncer.DebounceReduce(catalogEntityId,
            new ToNotify.MetricValueUpdated(catalogEntityId, sharedMemoryKey, space));
    }


    private async Task BroadcastNotificationBlock(IDictionary<object, ToNotify> entities, CancellationToken token)
    {
        var metrics = new Dictionary<Guid, CatalogEntityComputedMetric>();
        var sharedMemoryKeys = new Dictionary<string, CatalogEntityComputedMetric>();

        // Expands the reduced notices into the full set of entities whose values must be fetched.
        var toNotify = CollapseToEntities(entities);

        foreach (var item in toNotify)
        {
            if (item is ToNotify.MetricValueUpdated metricUpdated)
            {
                var computed =
                    await _metricService.GetMetricValue(metricUpdated.Space, metricUpdated.CatalogEntityId, token);

                // A metric with no computed value is left out of both result dictionaries.
                if (computed == null)
                    continue;

                metrics[metricUpdated.CatalogEntityId] = computed;
                if (string.IsNullOrEmpty(metricUpdated.SharedMemoryKey))
                    continue;

                // The metric value is also published under its shared memory key, so clients
                // tracking that key see the same value.
                sharedMemoryKeys[metricUpdated.SharedMemoryKey] = computed;
            }
            else if (item is ToNotify.SharedMemoryValueUpdated valueUpdated)
            {
                SharedMemorySectionItem? sectionItem;
                // Without a cached section item, the value is formatted with a default
                // CatalogMetricFormat.
                if (!_sharedMemSectionItemCache.TryGetValue(valueUpdated.KeyPath, out sectionItem))
                {
                    sectionItem = null;
                }

                var computed = await _metricService.GetSharedMemoryAsMetricValue(valueUpdated.Space,
                    valueUpdated.KeyPath, sectionItem?.FormatDefinition ?? new CatalogMetricFormat(), token);
                if (computed != null) sharedMemoryKeys[valueUpdated.KeyPath] = computed;
            }
        }

        // Nothing resolved means no event is sent and the logical clock does not advance.
        if (metrics.Count == 0 && sharedMemoryKeys.Count == 0)
            return;

        _notificationsService.NotifyBoardSubscription(Space, Id, new BoardEvent.MetricValuesUpdated(
            metrics.Select(kv => Tuple.Create(kv.Key, kv.Value)).ToArray(),
            sharedMemoryKeys.Select(kv => Tuple.Create(kv.Key, kv.Value)).ToArray(),
            GetNextLogicalClock()));
    }

    /// <summary>
    /// Example: a shared memory update for key "a" with two cached metric items X and Y yields
    /// SharedMemoryValueUpdated(a), MetricValueUpdated(X, a) and MetricValueUpdated(Y, a). ToNotify
    /// does not override Equals, so the HashSet compares by reference and every instance created
    /// here stays separate.
    /// </summary>
    private List<ToNotify> CollapseToEntities(IDictionary<object, ToNotify> entities)
    {
        var result = new HashSet<ToNotify>();

        foreach (var item in entities.Values)
        {
            if (item is ToNotify.MetricValueUpdated metricUpdated)
            {
                result.Add(metricUpdated);
                // If the metric's shared memory key has a shared memory section item, a second
                // metric notice is added carrying that item's key.
                if (_sharedMemSectionItemCache.TryGetValue(metricUpdated.SharedMemoryKey, out var sharedMemSectionItem))
                {
                    result.Add(new ToNotify.MetricValueUpdated(metricUpdated.CatalogEntityId,
                        sharedMemSectionItem.SharedMemoryKey, metricUpdated.Space));
                }
            }
            else if (item is ToNotify.SharedMemoryValueUpdated valueUpdated)
            {
                result.Add(valueUpdated);
                foreach (var metricItem in _metricItemsCache.GetValues(valueUpdated.KeyPath))
                {
                    // Cached metric items come only from GetMetricEntitiesOfBoard, which yields
                    // items with a catalog id, so the Guid.Empty fallback is not reached for them.
                    result.Add(new ToNotify.MetricValueUpdated(metricItem.CatalogItemId ?? Guid.Empty,
                        valueUpdated.KeyPath, valueUpdated.Space));
                }
            }
        }


        return result.ToList();
    }

    public async ValueTask SendBoardSnapshot(CancellationToken token)
    {
        // Relies on _boardSnapshot having been set by InitializeAsync or RebuildAsync.
        if (_isDisposed) return;

        _notificationsService.NotifyBoardSubscription(Space, Id,
            new BoardEvent.Snapshot(_boardSnapshot!, GetNextLogicalClock()));
    }

    public async Task RebuildAsync(CancellationToken cancellationToken)
    {
        EnsureNotDisposed();

        var latest = await _boardsService.GetBoardByCodeOrName(Space, BoardCode, _initiatorContext, cancellationToken);

        // When the board is not found, this throws before assigning, so the previous snapshot and
        // registrations stay in place.
        _boardSnapshot = latest ?? throw new InvalidOperationException("Board not found during rebuild");

        // reset mappings
        _subscription?.Dispose();
        // Cleared before re-registering so that, if CreateSubscription throws, Dispose does not
        // act on the old registrations a second time.
        _subscription = null; 
        _subscription = await CreateSubscription(cancellationToken);

        // The snapshot is sent only after the new registrations exist, so clients see the rebuilt
        // board.
        await SendBoardSnapshot(cancellationToken);
    }

    public void NotifyReady()
    {
        _readyTcs.TrySetResult(null!);
    }

    public async ValueTask AwaitTillReady(CancellationToken token)
    {
        // The token is not passed on, so this waits until NotifyReady is called whatever its
        // state.
        await _readyTcs.Task;
    }

    /// <summary>
    /// Creates a subscription for the metric entities of the current board snapshot
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    private async Task<BoardEntitySubscriptionTracker.Subscription> CreateSubscription(CancellationToken token)
    {
        // Each Add on this object writes to the shared tracker at once, and the object records
        // what to remove on Dispose.
        var subscription = _map.Subscribe(Id);
        try
        {
            foreach (var entity in GetMetricEntitiesOfBoard(_boardSnapshot!))
            {
                if (entity is SharedMemorySectionItem sharedMemoryItem)
                {
                    // The enumerator only drops null keys, so blank or whitespace keys are
                    // filtered here.
                    if (!string.IsNullOrWhiteSpace(sharedMemoryItem.SharedMemoryKey))
                    {
                        _sharedMemSectionItemCache[sharedMemoryItem.SharedMemoryKey] =
                            sharedMemoryItem;
                        subscription.AddMetricBySharedMemoryPath(sharedMemoryItem);
                    }
                }
                else if (entity is MetricSectionItem metricSectionItem)
                {
                    // A metric is registered by catalog id even without a resolved key; with a key
                    // it is also registered under that key and cached for fan-out.
                    var sm = await _metricService.ResolveSharedMemoryKey(Space,
                        metricSectionItem.CatalogItemId,
                        token);
                    if (!string.IsNullOrWhiteSpace(sm))
                    {
                        _metricItemsCache.Add(sm!, metricSectionItem);
                    }

                    subscription.AddMetricById(metricSectionItem, sm);
                }
            }

            // map it
            return subscription;
        }
        catch (Exception)
        {
            // Removes the entries already added to the tracker before rethrowing, so a failed
            // build leaves no partial registrations.
            subscription.Dispose();
            throw;
        }
    }


    /// <summary>
    /// Enumerates all the metric-related sections of a board
    /// </summary>
    /// <param name="board"></param>
    /// <returns></returns>
    private static IEnumerable<BoardSectionItem> GetMetricEntitiesOfBoard(BoardEntity board)
    {
        // A null board or null sections yields nothing, which gives an empty subscription.
        if (board?.Sections == null)
            yield break;

        foreach (var section in board.Sections.OfType<MetricSection>())
        {
            if (section.Items == null)
                continue;

            foreach (var item in section.Items)
            {
                // Items lacking a catalog id or shared memory key are skipped, as are item types
                // other than these two.
                if (item is MetricSectionItem { CatalogItemId: not null } withMetricCatalogId)
                {
                    yield return withMetricCatalogId;
                }
                else if (item is SharedMemorySectionItem { SharedMemoryKey: not null } withSharedMemoryKey)
                {
                    yield return withSharedMemoryKey;
                }
            }
        }
    }

    /// <summary>
    /// Generates a logical clock unique to this subscription
    /// </summary>
    /// <returns></returns>
    public long GetNextLogicalClock()
    {
        // Interlocked makes concurrent callers get distinct, increasing values: 1, 2, 3 and so on
        // for each instance.
        return Interlocked.Increment(ref _logicalClock);
    }

    private void EnsureNotDisposed()
    {
        if (_isDisposed)
            throw new ObjectDisposedException(nameof(BoardSubscription));
    }

    public void Dispose()
    {
        // Later calls return at once; the Notify methods also check this flag and drop updates
        // once it is set.
        if (_isDisposed) return;
        _isDisposed = true;
        // The debouncer is stopped before the tracker entries are removed.
        _metricDebouncer.Dispose();

        _subscription?.Dispose();
        _subscription = null;
    }

    /// <summary>
    /// Notice types carried through the debouncer; each one keeps the space its value must be read
    /// from.
    /// </summary>
    private abstract class ToNotify
    {
        public IServerSpace Space { get; set; }

        public class MetricValueUpdated : ToNotify
        {
            public Guid CatalogEntityId { get; }

            /// <summary>
            /// Nullable because a metric may have no shared memory key; BroadcastNotificationBlock
            /// skips key publication when it is null or empty.
            /// </summary>
            public string? SharedMemoryKey { get; }

            public MetricValueUpdated(Guid catalogEntityId, string sharedMemoryKey, IServerSpace space)
            {
                CatalogEntityId = catalogEntityId;
                SharedMemoryKey = sharedMemoryKey;
                Space = space;
            }
        }

        public class SharedMemoryValueUpdated : ToNotify
        {
            public string KeyPath { get; }

            public SharedMemoryValueUpdated(string keyPath, IServerSpace space)
            {
                Space = space;
                KeyPath = keyPath;
            }
        }
    }
}

/// <summary>
/// A Board subscription represent a single subscribed user in the hub
/// </summary>
public interface IBoardSubscription : IDisposable
{
    /// <summary>
    /// The subscription id
    /// </summary>
    BoardSubscriptionId Id { get; }

    IServerSpace Space { get; }
    string BoardCode { get; }
    Guid? BoardId { get; }

    /// <summary>
    /// Initializes the subscription
    /// </summary>
    /// <param name="subscriptionFanoutMap"></param>
    /// <param name="token"></param>
    ValueTask InitializeAsync(BoardEntitySubscriptionTracker subscriptionFanoutMap, CancellationToken token);

    /// <summary>
    /// Notifies about a metric value update
    /// </summary>
    /// <param name="space"></param>
    /// <param name="sharedMemoryKey"></param>
    /// <param name="catalogEntityId"></param>
    void NotifyMetricValueUpdated(IServerSpace space, string sharedMemoryKey, Guid catalogEntityId);

    /// <summary>
    /// notifies about shared memory value update
    /// </summary>
    /// <param name="space"></param>
    /// <param name="keyPath"></param>
    void NotifySharedMemoryValueUpdated(IServerSpace space, string keyPath);

    /// <summary>
    /// Sends a board snapshot
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    ValueTask SendBoardSnapshot(CancellationToken token);

    /// <summary>
    /// Rebuilds this subscription
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task RebuildAsync(CancellationToken cancellationToken);
    /// <summary>
    /// In BoardSubscription this completes the task that AwaitTillReady waits on.
    /// </summary>
    void NotifyReady();
    ValueTask AwaitTillReady(CancellationToken token);
}
