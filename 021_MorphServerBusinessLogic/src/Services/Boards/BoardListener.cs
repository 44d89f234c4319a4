/*
 * Keeps one board's subscribers informed. It loads the board, registers the board's metric and
 * state items on a notification route, and watches the data files behind chart and table sections.
 * Updates arrive through the Notify methods and go into a debouncer, which hands batches to
 * BroadcastNotificationBlock. That method expands each batch to every affected item, fetches
 * current values and sends one board event per kind. InitializeAsync must run before
 * SendBoardSnapshot or RebuildAsync, and RebuildAsync replaces the route, the monitor and the key
 * caches. Every event sent carries the next value of a per-listener counter.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Boards.Metric;
using Morph.Server.BusinessLogic.Boards.Table;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.DataCatalog;
using Morph.Server.BusinessLogic.Services.FileMonitorService;
using Morph.Server.FSLogic.Models;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Util;

namespace Morph.Server.BusinessLogic.Services.Boards;

internal class BoardListener : IBoardListener, IDisposable
{
    private readonly IFileMonitorService _fileMonitorService;
    private readonly InitiatorContext _initiatorContext;
    private readonly ISpaceCatalogMetricService _metricService;
    private readonly ISpaceCatalogStateService _stateService;
    private readonly ISpaceBoardsService _boardsService;
    private readonly INotificationsService _notificationsService;

    public IServerSpace Space { get; }

    private bool _isInitialized;
    private bool _isDisposed;
    private long _logicalClock;
    /// <summary>
    /// Collects notifications by key between broadcasts. The journal it passes on is a dictionary,
    /// so a batch holds at most one entry per key.
    /// </summary>
    private readonly DebounceReducer<object, ToNotify> _eventDebouncer;
    /// <summary>
    /// Shared-memory metric items by their key, filled while the route is built. A later item with
    /// the same key replaces an earlier one. The broadcast reads the item's format definition from
    /// here, and CollapseToEntities uses the cache for lookups.
    /// </summary>
    private readonly ConcurrentDictionary<string, SharedMemorySectionItem> _sharedMemSectionItemCache = new();
    /// <summary>
    /// Shared-memory state items by key. Their Rules are needed to turn a raw value into a state,
    /// and a hit here makes CollapseToEntities add a state entry with no catalog id.
    /// </summary>
    private readonly ConcurrentDictionary<string, SharedMemoryStateSectionItem> _sharedMemStateSectionItemCache = new();
    /// <summary>
    /// Catalog metric items grouped by the shared-memory key their catalog entry resolves to.
    /// Several items can share one key, so one raw value change fans out to all of them.
    /// </summary>
    private readonly ConcurrentMultiValueDictionary<string, MetricSectionItem> _metricItemsCache = new();
    /// <summary>
    /// Catalog state items grouped by resolved shared-memory key, used the same way as the metric
    /// cache above.
    /// </summary>
    private readonly ConcurrentMultiValueDictionary<string, StateSectionItem> _stateItemsCache = new();
    /// <summary>
    /// Completed by NotifySubscriberIsReady. Continuations run asynchronously, so waiters do not
    /// resume on the thread that signals readiness.
    /// </summary>
    private readonly TaskCompletionSource<object> _subscriberReadyTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Board as last loaded. It is null until InitializeAsync finds the board, which is why BoardId
    /// is null before then.
    /// </summary>
    private BoardEntity? _boardSnapshot;
    private BoardEntityNotificationsRouter? _entityNotificationsRouter;
    private IDisposable? _notificationRoute;
    private IBoardFileChangeMonitor? _fileChangeMonitor;

    public BoardListener(IServerSpace space, BoardListenerId id, string boardCode,
        IFileMonitorService fileMonitorService, InitiatorContext initiatorContext, IServiceProvider serviceProvider)
    {
        _fileMonitorService = fileMonitorService;
        _initiatorContext = initiatorContext;
        // Every batch gathered by the debouncer is delivered to BroadcastNotificationBlock.
        _eventDebouncer = new DebounceReducer<object, ToNotify>(BroadcastNotificationBlock, 5000);
        BoardCode = boardCode;
        Space = space;
        Id = id;
        // The catalog, board and notification services are taken from the provider.
        // GetRequiredService throws if any of them is not registered.
        _metricService = serviceProvider.GetRequiredService<ISpaceCatalogMetricService>();
        _stateService = serviceProvider.GetRequiredService<ISpaceCatalogStateService>();
        _boardsService = serviceProvider.GetRequiredService<ISpaceBoardsService>();
        _notificationsService = serviceProvider.GetRequiredService<INotificationsService>();
    }

    public BoardListenerId Id { get; }
    public string BoardCode { get; }
    public Guid? BoardId => _boardSnapshot?.Id;

    public async ValueTask InitializeAsync(BoardEntityNotificationsRouter entityNotificationsRouter, CancellationToken token)
    {
        // A repeated call returns without doing anything.
        if (_isInitialized) return;
        EnsureNotDisposed();
        _isInitialized = true;

        if (string.IsNullOrEmpty(BoardCode))
            throw new InvalidOperationException("Board code is not provided");

        // A null result throws before the router is stored or any route or monitor is created.
        _boardSnapshot = await _boardsService.GetBoardByCodeOrName(Space, BoardCode, _initiatorContext, token);
        if (_boardSnapshot == null)
            throw new InvalidOperationException($"Board with code `{BoardCode}` not found");

        _entityNotificationsRouter = entityNotificationsRouter;
        // The route needs both the router stored just above and the snapshot, so this order is
        // required.
        _notificationRoute = await CreateEntitiesNotificationRoute(token);
        _fileChangeMonitor = await CreateFileChangeNotificationMonitor(token);
    }

    public ValueTask SendBoardSnapshot(CancellationToken token)
    {
        if (_isDisposed) return ValueTask.CompletedTask;
        // The snapshot must already be set by InitializeAsync or RebuildAsync. Each call takes a
        // new clock value, so a resent snapshot orders after earlier events.
        _notificationsService.NotifyBoardSubscription(Space, Id, new BoardEvent.Snapshot(_boardSnapshot!, GetNextLogicalClock()));
        return ValueTask.CompletedTask;
    }

    public async Task RebuildAsync(CancellationToken cancellationToken)
    {
        EnsureNotDisposed();

        // The lookup and its null check come before anything is released. If the board is missing,
        // the old route, monitor and caches stay in place.
        var board = await _boardsService.GetBoardByCodeOrName(Space, BoardCode, _initiatorContext, cancellationToken);
        _boardSnapshot = board ?? throw new InvalidOperationException("Board not found during rebuild");

        // The old route and monitor are released before new ones are built from the new snapshot.
        // The key caches are emptied so entries from the previous layout do not stay.
        _notificationRoute?.Dispose();
        _sharedMemSectionItemCache.Clear();
        _sharedMemStateSectionItemCache.Clear();
        _metricItemsCache.Clear();
        _stateItemsCache.Clear();
        _notificationRoute = null;
        _fileChangeMonitor?.Dispose();
        _fileChangeMonitor = null;

        // The route and monitor are rebuilt from the new snapshot and refill the caches. The
        // snapshot is sent last, after the new layout is wired.
        _notificationRoute = await CreateEntitiesNotificationRoute(cancellationToken);
        _fileChangeMonitor = await CreateFileChangeNotificationMonitor(cancellationToken);
        await SendBoardSnapshot(cancellationToken);
    }

    private async Task<IBoardFileChangeMonitor> CreateFileChangeNotificationMonitor(CancellationToken cancellationToken)
    {
        // NotifyDatasetFileChanged is the monitor's callback, so file changes enter the same
        // debouncer as value updates.
        var monitor = new BoardDatasetChangeMonitor(NotifyDatasetFileChanged, _fileMonitorService, Space);
        try
        {
            foreach (var section in _boardSnapshot!.Sections.OfType<ChartsSection>())
            {
                // Incomplete sections are skipped without error and raise no file events. So are
                // sections whose dataset path lookup returns an error.
                if (section.IsIncomplete) continue;
                var dataset = await _boardsService.GetSectionDatasetPhysicalFilePath(Space, section, cancellationToken);
                if (dataset.IsError) continue;
                await monitor.ListenToChartSourceChanges(section, dataset.ResultValue, cancellationToken);
            }

            foreach (var section in _boardSnapshot.Sections.OfType<TableSection>())
            {
                if (section.IsIncomplete) continue;
                var dataset = await _boardsService.GetSectionDatasetPhysicalFilePath(Space, section, cancellationToken);
                if (dataset.IsError) continue;
                await monitor.ListenToTableSourceChanges(section, dataset.ResultValue, cancellationToken);
            }
        }
        catch (Exception)
        {
            // A failure part-way disposes the monitor, with whatever it already watches, and then
            // rethrows.
            monitor?.Dispose();
            throw;
        }

        return monitor;
    }

    /// <summary>
    /// TrySetResult makes repeated calls harmless. The null result is never read; only completion
    /// matters.
    /// </summary>
    public void NotifySubscriberIsReady() => _subscriberReadyTcs.TrySetResult(null!);

    public async ValueTask AwaitTillSubscriberReady(CancellationToken token)
    {
        // Returns at once when the subscriber has already signalled readiness.
        if (_subscriberReadyTcs.Task.IsCompleted) return;
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Cancellation completes a second task instead of faulting, so WhenAny can race it against
        // readiness. A token that is already cancelled completes it during Register. The
        // registration is removed when the method exits.
        using var cancellationTokenRegistration = token.Register(() => { tcs.TrySetResult(true); });
        var task = await Task.WhenAny(_subscriberReadyTcs.Task, tcs.Task);
        // The method returns normally only when readiness won the race. Otherwise it reports
        // cancellation with the caller's token.
        if (task != _subscriberReadyTcs.Task)
        {
            throw new OperationCanceledException(token);
        }
        return;
    }

    private async Task<BoardEntityNotificationsRouter.EntityNotificationRoute> CreateEntitiesNotificationRoute(CancellationToken token)
    {
        // The route is created for this listener's Id and gets one entry per usable metric or
        // state item below.
        var notificationRoute = _entityNotificationsRouter!.CreateRoute(Id);
        try
        {
            foreach (var entity in GetMetricAndStateEntitiesOfBoard(_boardSnapshot!))
            {
                switch (entity)
                {
                    case SharedMemorySectionItem smItem:
                        // Items with a blank key are dropped here, although
                        // GetMetricAndStateEntitiesOfBoard rejects only null keys.
                        if (!string.IsNullOrWhiteSpace(smItem.SharedMemoryKey))
                        {
                            _sharedMemSectionItemCache[smItem.SharedMemoryKey] = smItem;
                            notificationRoute.AddMetricBySharedMemoryPath(smItem);
                        }
                        break;
                    case MetricSectionItem mItem:
                    {
                        // A catalog metric is added to the route by id whether or not a
                        // shared-memory key resolves. Only a resolved key enters the cache that
                        // CollapseToEntities uses to fan raw changes out to catalog items.
                        var shm = await _metricService.ResolveSharedMemoryKey(Space, mItem.CatalogItemId, token);
                        if (!string.IsNullOrWhiteSpace(shm))
                        {
                            _metricItemsCache.Add(shm, mItem);
                        }
                        notificationRoute.AddMetricById(mItem, shm);
                        break;
                    }
                    case SharedMemoryStateSectionItem smsItem:
                        if (!string.IsNullOrWhiteSpace(smsItem.SharedMemoryKey))
                        {
                            _sharedMemStateSectionItemCache[smsItem.SharedMemoryKey] = smsItem;
                            notificationRoute.AddStateBySharedMemoryPath(smsItem);
                        }
                        break;
                    case StateSectionItem smItem:
                    {
                        // Handled like catalog metrics: always added by id, and cached by key only
                        // when a key resolves.
                        var shm = await _stateService.ResolveSharedMemoryKey(Space, smItem.CatalogItemId, token);
                        if (!string.IsNullOrWhiteSpace(shm))
                        {
                            _stateItemsCache.Add(shm, smItem);
                        }
                        notificationRoute.AddStateById(smItem, shm);
                        break;
                    }
                }
            }
        }
        catch (Exception)
        {
            // On failure the partly filled route is disposed before the exception is rethrown.
            // Cache entries already written stay in place.
            notificationRoute.Dispose();
            throw;
        }

        return notificationRoute;
    }

    /// <summary>
    /// Yields the items of every metric section that carry the identifier they need: a catalog id
    /// for catalog items, a shared-memory key for raw items. Items of other types, or with that
    /// identifier null, are skipped. A null board, section list or item list yields nothing.
    /// </summary>
    private static IEnumerable<BoardSectionItem> GetMetricAndStateEntitiesOfBoard(BoardEntity board)
    {
        if (board?.Sections == null) yield break;
        foreach (var section in board.Sections.OfType<Morph.Server.BusinessLogic.Boards.Metric.MetricSection>())
        {
            if (section.Items == null) continue;
            foreach (var item in section.Items)
            {
                switch (item)
                {
                    case MetricSectionItem catalogMetric when catalogMetric.CatalogItemId != null:
                        yield return catalogMetric;
                        break;
                    case SharedMemorySectionItem sm when sm.SharedMemoryKey != null:
                        yield return sm;
                        break;
                    case StateSectionItem state when state.CatalogItemId != null:
                        yield return state;
                        break;
                    case SharedMemoryStateSectionItem sms when sms.SharedMemoryKey != null:
                        yield return sms;
                        break;
                }
            }
        }
    }

    private void EnsureNotDisposed()
    {
        if (_isDisposed) throw new ObjectDisposedException(nameof(BoardListener));
    }

    public void Dispose()
    {
        if (_isDisposed) return;
        Loggers.WebConsole.Debug("Disposing board listener {BoardListenerId} for board {BoardCode}", Id, BoardCode);
        // The flag is set first, so the Notify methods and SendBoardSnapshot stop at once. Later
        // Dispose calls return early.
        _isDisposed = true;
        _eventDebouncer.Dispose();
        _notificationRoute?.Dispose();
        _notificationRoute = null;
        _fileChangeMonitor?.Dispose();
        _fileChangeMonitor = null;
    }

    public void NotifySharedMemoryValueUpdated(IServerSpace space, string keyPath)
    {
        if (_isDisposed) return;
        // Raw updates are keyed by path, so repeated changes to one path within a batch leave a
        // single journal entry.
        _eventDebouncer.DebounceReduce(keyPath, new ToNotify.SharedMemoryValueUpdated(keyPath, space));
    }

    public void NotifyMetricValueUpdated(IServerSpace space, string sharedMemoryKey, Guid catalogEntityId)
    {
        if (_isDisposed) return;
        // Keyed by catalog id, so repeated updates of one metric within a batch leave a single
        // entry.
        _eventDebouncer.DebounceReduce(catalogEntityId, new ToNotify.MetricValueUpdated(catalogEntityId, sharedMemoryKey, space));
    }

    public void NotifyStateValueUpdated(IServerSpace space, string sharedMemoryKey, Guid catalogEntityId)
    {
        if (_isDisposed) return;
        _eventDebouncer.DebounceReduce(catalogEntityId, new ToNotify.StateValueUpdated(catalogEntityId, sharedMemoryKey, space));
    }

    private Task NotifyDatasetFileChanged(string datasetPath, Guid? sectionId, IServerSpace space)
    {
        if (_isDisposed) return Task.CompletedTask;
        // The key combines section id and path, so one file used by two sections keeps one entry
        // per section. A null section id gives a key that starts with the dash.
        _eventDebouncer.DebounceReduce($"{sectionId}-{datasetPath}", new ToNotify.DatasetFileChanged(datasetPath, sectionId, space));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Metric and state values go out before dataset changes, each as its own event. An exception
    /// in either step is logged and not rethrown, and a failure in the first step skips the second
    /// for this batch.
    /// </summary>
    private async Task BroadcastNotificationBlock(IDictionary<object, ToNotify> notificationJournal, CancellationToken token)
    {
        try
        {
            await BroadcastMetricsNotificationBlock(notificationJournal, token);
            await BroadcastDatasetFileChangedBlock(notificationJournal, token);
        }
        catch (Exception e)
        {
            Loggers.WebConsole.Warning(e, "Failed to broadcast board notifications");
        }
    }

    private Task BroadcastDatasetFileChangedBlock(IDictionary<object, ToNotify> notificationJournal, CancellationToken token)
    {
        // Groups section ids by file path. For example, entries (s1, a.csv), (s2, a.csv) and (no
        // section, b.csv) give a.csv → [s1, s2] and b.csv → []. A path is listed even when no
        // section id came with it.
        var changedFilesGrouped = new Dictionary<string, List<Guid>>();

        foreach (var kv in notificationJournal)
        {
            if (kv.Value is not ToNotify.DatasetFileChanged datasetFileChanged) continue;
            var path = datasetFileChanged.DatasetPath;
            if (!changedFilesGrouped.TryGetValue(path, out var ids))
            {
                ids = new List<Guid>();
                changedFilesGrouped[path] = ids;
            }
            if (datasetFileChanged.SectionId.HasValue) ids.Add(datasetFileChanged.SectionId.Value);
        }

        // A batch with no dataset entries sends no event and uses no clock value.
        if (changedFilesGrouped.Count == 0) return Task.CompletedTask;

        var changedFiles = changedFilesGrouped
            .Select(kv => new BoardEvent.DatasetFilesChanged.FileChange(kv.Key, kv.Value))
            .ToArray();

        _notificationsService.NotifyBoardSubscription(Space, Id, new BoardEvent.DatasetFilesChanged(changedFiles, GetNextLogicalClock()));
        return Task.CompletedTask;
    }

    private async Task BroadcastMetricsNotificationBlock(IDictionary<object, ToNotify> notificationJournal, CancellationToken token)
    {
        var metrics = new Dictionary<Guid, Morph.Server.BusinessLogic.Catalog.CatalogEntityComputedMetric?>();
        var sharedMemoryKeys = new Dictionary<string, Morph.Server.BusinessLogic.Catalog.CatalogEntityComputedMetric?>();
        var states = new Dictionary<Guid, Morph.Server.BusinessLogic.Catalog.CatalogEntityComputedState?>();
        var sharedMemoryStates = new Dictionary<string, Morph.Server.BusinessLogic.Catalog.CatalogEntityComputedState?>();

        // The batch is expanded first, so a raw or catalog change also reaches every item bound to
        // the same shared-memory key.
        var entitiesToNotify = CollapseToEntities(notificationJournal);

        foreach (var notification in entitiesToNotify)
        {
            switch (notification)
            {
                case ToNotify.MetricValueUpdated metricUpdated:
                    {
                        // Values are fetched at broadcast time, and a null value drops the entry.
                        // The value is stored under the catalog id and, when present, under the
                        // shared-memory key, so items bound either way get it.
                        var metricValue = await _metricService.GetMetricValue(metricUpdated.Space, metricUpdated.CatalogEntityId, token);
                        if (metricValue == null) continue;
                        metrics[metricUpdated.CatalogEntityId] = metricValue;
                        if (!string.IsNullOrEmpty(metricUpdated.SharedMemoryKey))
                        {
                            sharedMemoryKeys[metricUpdated.SharedMemoryKey] = metricValue;
                        }
                        break;
                    }
                case ToNotify.SharedMemoryValueUpdated valueUpdated:
                    {
                        // Without a cached section item, the value is formatted with a default
                        // CatalogMetricFormat.
                        var smItem = _sharedMemSectionItemCache.TryGetValue(valueUpdated.KeyPath, out var item) ? item : null;
                        var metricValue = await _metricService.GetSharedMemoryAsMetricValue(valueUpdated.Space, valueUpdated.KeyPath, smItem?.FormatDefinition ?? new Morph.Server.BusinessLogic.Catalog.CatalogMetricFormat(), token);
                        if (metricValue == null) continue;
                        sharedMemoryKeys[valueUpdated.KeyPath] = metricValue;
                        break;
                    }
                case ToNotify.StateValueUpdated stateUpdated:
                    {
                        // If catalog state changed
                        if (stateUpdated.CatalogEntityId != null)
                        {
                            // Each state is fetched once per batch, even when several expanded
                            // entries name it. If that fetch returned a value, it is also mapped
                            // to this entry's shared-memory key.
                            var stateId = stateUpdated.CatalogEntityId.Value;
                            if (!states.ContainsKey(stateId))
                            {
                                var stateValue = await _stateService.GetStateValue(stateUpdated.Space, stateId, token);
                                if (stateValue != null) states[stateId] = stateValue;
                            }
                            if (!string.IsNullOrEmpty(stateUpdated.SharedMemoryKey) && states.TryGetValue(stateId, out var cachedState))
                            {
                                sharedMemoryStates[stateUpdated.SharedMemoryKey] = cachedState;
                            }
                        }
                        else
                        {
                            // Shared-memory only notification; compute via mapping rules for precise per-item values
                            if (!string.IsNullOrEmpty(stateUpdated.SharedMemoryKey) && !sharedMemoryStates.ContainsKey(stateUpdated.SharedMemoryKey))
                            {
                                // Keys with no shared-memory state item on this board produce no
                                // value.
                                if (_sharedMemStateSectionItemCache.TryGetValue(stateUpdated.SharedMemoryKey, out var smsItem))
                                {
                                    var stateValue = await _stateService.GetSharedMemoryAsStateValue(
                                        stateUpdated.Space,
                                        stateUpdated.SharedMemoryKey,
                                        smsItem.Rules,
                                        token);
                                    if (stateValue != null) sharedMemoryStates[stateUpdated.SharedMemoryKey] = stateValue;
                                }
                            }
                        }
                        break;
                    }
            }
        }

        // An empty result sends nothing and does not advance the clock.
        if (metrics.Count == 0 && sharedMemoryKeys.Count == 0 && states.Count == 0 && sharedMemoryStates.Count == 0)
            return;

        // All four groups travel in one event as id or key pairs with their values.
        _notificationsService.NotifyBoardSubscription(
            Space,
            Id,
            new BoardEvent.MetricOrStateValuesUpdated(
                metrics.Select(kv => Tuple.Create(kv.Key, kv.Value)).ToArray(),
                sharedMemoryKeys.Select(kv => Tuple.Create(kv.Key, kv.Value)).ToArray(),
                states.Select(kv => Tuple.Create(kv.Key, kv.Value)).ToArray(),
                sharedMemoryStates.Select(kv => Tuple.Create(kv.Key, kv.Value)).ToArray(),
                GetNextLogicalClock()));
    }

    /// <summary>
    /// Expands metric and raw shared-memory journal entries into every notification they imply,
    /// using the caches built with the route. Dataset entries are read straight from the journal by
    /// BroadcastDatasetFileChangedBlock.
    /// </summary>
    private List<ToNotify> CollapseToEntities(IDictionary<object, ToNotify> entities)
    {
        var expanded = new HashSet<ToNotify>();
        foreach (var entity in entities.Values)
        {
            switch (entity)
            {
                case ToNotify.MetricValueUpdated e:
                    {
                        expanded.Add(e);
                        // A metric without a shared-memory key affects nothing else.
                        if (string.IsNullOrEmpty(e.SharedMemoryKey)) break;
                        if (_sharedMemSectionItemCache.TryGetValue(e.SharedMemoryKey, out var item))
                        {
                            expanded.Add(new ToNotify.MetricValueUpdated(e.CatalogEntityId, item.SharedMemoryKey, e.Space));
                        }
                        // For example, if metric M resolves to key k and state items S1 and S2
                        // also resolve to k, the output holds M's entry plus state entries for S1
                        // and S2. It gains one more entry, with no catalog id, when a raw state
                        // item uses k.
                        foreach (var stateItem in _stateItemsCache.GetValues(e.SharedMemoryKey))
                        {
                            expanded.Add(new ToNotify.StateValueUpdated(stateItem.CatalogItemId, e.SharedMemoryKey, e.Space));
                        }
                        // Also republish raw shared-memory state section for this key
                        if (_sharedMemStateSectionItemCache.TryGetValue(e.SharedMemoryKey, out _))
                        {
                            expanded.Add(new ToNotify.StateValueUpdated(null, e.SharedMemoryKey, e.Space));
                        }
                        break;
                    }
                case ToNotify.SharedMemoryValueUpdated e:
                    {
                        expanded.Add(e);
                        foreach (var item in _metricItemsCache.GetValues(e.KeyPath))
                        {
                            // Items in this cache came from GetMetricAndStateEntitiesOfBoard,
                            // which yields only catalog metrics with an id, so their id was
                            // non-null when cached.
                            expanded.Add(new ToNotify.MetricValueUpdated(item.CatalogItemId ?? Guid.Empty, e.KeyPath, e.Space));
                        }

                        foreach (var stateItem in _stateItemsCache.GetValues(e.KeyPath))
                        {
                            expanded.Add(new ToNotify.StateValueUpdated(stateItem.CatalogItemId, e.KeyPath, e.Space));
                        }
                        // Also republish raw shared-memory state section for this key
                        if (_sharedMemStateSectionItemCache.TryGetValue(e.KeyPath, out _))
                        {
                            expanded.Add(new ToNotify.StateValueUpdated(null, e.KeyPath, e.Space));
                        }
                        break;
                    }
            }
        }

        return expanded.ToList();
    }

    /// <summary>
    /// Interlocked keeps values unique and increasing across threads; the first value handed out is
    /// 1.
    /// </summary>
    public long GetNextLogicalClock() => Interlocked.Increment(ref _logicalClock);

    #region Internal event definitions

    /// <summary>
    /// Journal entries collected by the debouncer. Space records which space an update came from
    /// and is passed back to the catalog services when values are fetched.
    /// </summary>
    private abstract class ToNotify
    {
        public IServerSpace Space { get; set; } = null!;

        protected ToNotify()
        {
        }

        public class MetricValueUpdated : ToNotify
        {
            public Guid CatalogEntityId { get; }
            public string SharedMemoryKey { get; }

            public MetricValueUpdated(Guid catalogEntityId, string sharedMemoryKey, IServerSpace space)
            {
                CatalogEntityId = catalogEntityId;
                SharedMemoryKey = sharedMemoryKey;
                Space = space;
            }
        }

        public class StateValueUpdated : ToNotify
        {
            /// <summary>
            /// Null marks a raw shared-memory state, computed from the board item's rules instead
            /// of from a catalog entry.
            /// </summary>
            public Guid? CatalogEntityId { get; }
            public string SharedMemoryKey { get; }

            public StateValueUpdated(Guid? catalogEntityId, string sharedMemoryKey, IServerSpace space)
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

        public class DatasetFileChanged : ToNotify
        {
            public string DatasetPath { get; }
            /// <summary>
            /// Null when the change is not tied to a section; the path is still listed in the
            /// event.
            /// </summary>
            public Guid? SectionId { get; }

            public DatasetFileChanged(string datasetPath, Guid? sectionId, IServerSpace space)
            {
                DatasetPath = datasetPath;
                SectionId = sectionId;
                Space = space;
            }
        }
    }

    #endregion
}
