/*
 * Tracks live board subscriptions, one per SignalR connection, and routes server events to them
 * through a single queued handler. Subscribing creates and initializes a BoardListener with the
 * shared notifications router, then enqueues an internal event so the first board snapshot is sent
 * from the handler. Shared memory, catalog state and metric events go to the subscription ids the
 * router returns for the changed key or entity, and a board update rebuilds every subscription of
 * that board. Subscriptions expire 24 hours after creation or after their last notification, and
 * are disposed when they expire or when their connection terminates.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.Boards.Issues.Events;
using Morph.Server.BusinessLogic.Services.FileMonitorService;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.DataCatalog;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;


namespace Morph.Server.BusinessLogic.Services.Boards;

public class SpaceBoardsSubscriptionService : QueuedSingleEventHandlerBase<EventBase>, ISpaceBoardsSubscriptionService
{
    /// <summary>
    /// Internal event that carries a newly initialized listener through the handler's queue, so its
    /// snapshot is sent by HandleAsync.
    /// </summary>
    private class ServiceSubscriptionCreatedEvent : InternalServiceEvent
    {
        public ServiceSubscriptionCreatedEvent(IBoardListener listener) : base("ServiceSubscriptionCreated", "BoardSubscription")
        {
            Listener = listener;
        }
        
        public IBoardListener Listener { get; }
    }

    private readonly IServiceProvider _serviceProvider;
    private readonly IMailboxQueue<EventBase> _queue;
    private readonly IFileMonitorService _fileMonitorService;
    /// <summary>
    /// Keyed by a listener id derived from the connection id, so each connection holds at most one
    /// subscription.
    /// </summary>
    private readonly TTLConcurrentDictionary<BoardListenerId, IBoardListener> _subscriptions = new();
    private readonly BoardEntityNotificationsRouter _entityNotificationsRouter = new();
    /// <summary>
    /// TTL applied when a subscription is stored and again each time a notification refreshes it.
    /// </summary>
    private readonly TimeSpan _subscriptionLifetime = TimeSpan.FromHours(24);

    /// <summary>
    /// The message types this handler accepts; HandleAsync branches on the same five types.
    /// </summary>
    public override Type[] KnownMessageTypes { get; } = new[]
    {
        typeof(ServiceSubscriptionCreatedEvent),
        typeof(MetricUpdatedEvent),
        typeof(CatalogStateUpdatedEvent),
        typeof(SharedMemorySetEvent),
        typeof(BoardUpdatedEvent)
    };

    public SpaceBoardsSubscriptionService(IServiceProvider serviceProvider, IMailboxQueue<EventBase> queue, IServerLogger logger,
        IFileMonitorService fileMonitorService, IEventBusService eventBusService) : base(queue, logger, eventBusService)
    {
        _queue = queue;
        _fileMonitorService = fileMonitorService;
        _serviceProvider = serviceProvider;

        // Entries removed by expiry are disposed here, while TerminateSubscription disposes the
        // ones it removes itself.
        _subscriptions.SetTtlRemovalCleanupAction((subscriptionId, subscription) =>
        {
            Loggers.WebConsole.Debug("Subscription {SubscriptionId} expired by TTL, disposing it", subscriptionId);
            subscription.Dispose();
        });
    }

    /// <summary>
    /// Extends the subscription's TTL to 24 hours from now whenever it receives a notification.
    /// Returns null once it has expired or been terminated.
    /// </summary>
    private IBoardListener? GetAndRefreshSubscription(BoardListenerId boardId)
    {
        if (!_subscriptions.TryGetValue(boardId, out var subscription))
            return null;
        _subscriptions.TryUpdate(boardId, subscription, DateTime.UtcNow.Add(_subscriptionLifetime));
        return subscription;
    }

    public ValueTask<BoardListenerId?> TerminateSubscription(
        string connectionId, CancellationToken token)
    {
        Loggers.WebConsole.Debug("Terminating subscription for connection {ConnectionId}", connectionId);
        // Uses the same id derivation as SubscribeToBoard, so a connection id maps back to its
        // subscription.
        var boardId = BoardListenerId.FromSignalRConnectionId(connectionId);
        // Returns null when there is nothing to remove, for example on a second terminate for the
        // same connection.
        if (!_subscriptions.TryRemoveItem(boardId, out var registeredSubscription))
            return ValueTask.FromResult<BoardListenerId?>(null);
        registeredSubscription.Dispose();
        return ValueTask.FromResult<BoardListenerId?>(registeredSubscription.Id);
    }

    public async ValueTask<IBoardListener> SubscribeToBoard(
        IServerSpace space, string connectionId, string boardCode, InitiatorContext initiatorContext, CancellationToken token)
    {
        // The listener is built before checking for an existing subscription, so a duplicate
        // subscribe still constructs one and then disposes it.
        var createdSubscription = new BoardListener(space, BoardListenerId.FromSignalRConnectionId(connectionId), boardCode,
            _fileMonitorService, initiatorContext, _serviceProvider);
        
        Loggers.WebConsole.Debug("Created board listener {ListenerId} for board {BoardId}", 
            createdSubscription.Id, boardCode);

        bool addedSuccessfully = false;
        try
        {
            // If the connection already has a subscription, the existing one is kept even if it is
            // for a different board code, and the new listener is discarded. Comparing references
            // tells which case occurred.
            var subscription = _subscriptions.AddOrUpdateWithFactory(createdSubscription.Id, _ => createdSubscription,
                (_, existing) => existing, DateTime.UtcNow.Add(_subscriptionLifetime));

            if (subscription == createdSubscription)
            {
                addedSuccessfully = true;
                // Initialization finishes before the created event is queued, so the handler only
                // sends snapshots for initialized listeners.
                await subscription.InitializeAsync(_entityNotificationsRouter, token);
                await _queue.EnqueueAsync(new ServiceSubscriptionCreatedEvent(subscription));
                Loggers.WebConsole.Debug("Subscription for {ListenerId} to board {BoardId} initialized", 
                    createdSubscription.Id, boardCode);
            }
            else
            {
                Loggers.WebConsole.Debug("Subscription for {ListenerId} already exists, disposing the newly created one",
                    createdSubscription.Id);
                createdSubscription.Dispose();
            }
            return subscription;
        }
        catch (Exception ex)
        {
            Loggers.WebConsole.Error(ex, "Failed to subscribe to board {BoardId}", boardCode);
            // On failure the new listener is disposed and, if it had been stored, removed, so the
            // connection can subscribe again.
            createdSubscription.Dispose();
            if (addedSuccessfully)
                _subscriptions.TryRemoveItem(createdSubscription.Id, out _);
            throw;
        }
    }

    public override async Task HandleAsync(EventBase message)
    {
        if (message is ServiceSubscriptionCreatedEvent createdEvent)
        {
            // Wait for the subscriber to be ready with timeout.
            using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
            {
                try
                {
                    await createdEvent.Listener.AwaitTillSubscriberReady(timeout.Token);
                }
                catch (OperationCanceledException)
                {
                    Loggers.WebConsole.Warning("Wait for subscriber ready timed out for {ListenerId}/{BoardCode}; proceeding",
                        createdEvent.Listener.Id, createdEvent.Listener.BoardCode);
                }
                await createdEvent.Listener.SendBoardSnapshot(timeout.Token);
            }
        }
        else if (message is SharedMemorySetEvent sharedMemorySetEvent)
        {
            // The router returns the ids of subscriptions interested in this key. Ids whose
            // subscription is gone are logged and skipped, and each delivery also refreshes the
            // TTL.
            foreach (var subscriptionId in _entityNotificationsRouter
                         .GetSubscriptionsForSharedMemoryKey(sharedMemorySetEvent.KeyPath))
            {
                var subscription = GetAndRefreshSubscription(subscriptionId);
                if (subscription == null)
                {
                    Loggers.WebConsole.Warning("Subscription {SubscriptionId} not found when notifying about shared memory update {KeyPath}", 
                        subscriptionId, sharedMemorySetEvent.KeyPath);
                    continue;
                }
                subscription.NotifySharedMemoryValueUpdated(sharedMemorySetEvent.Space, sharedMemorySetEvent.KeyPath);
            }
        }
        else if (message is CatalogStateUpdatedEvent catalogStateUpdatedEvent)
        {
            // Same pattern as the shared memory branch, keyed by the catalog state entity id.
            foreach (var subscriptionId in _entityNotificationsRouter.GetSubscriptionsForStateId(
                         catalogStateUpdatedEvent.StateEntityId))
            {
                var subscription = GetAndRefreshSubscription(subscriptionId);
                if (subscription == null)
                {
                    Loggers.WebConsole.Warning("Subscription {SubscriptionId} not found when notifying about state update {StateId}",
                        subscriptionId, catalogStateUpdatedEvent.StateEntityId);
                    continue;
                }
                subscription.NotifyStateValueUpdated(
                    catalogStateUpdatedEvent.Space, catalogStateUpdatedEvent.SharedMemoryKey, catalogStateUpdatedEvent.StateEntityId);
            }
        }
        else if (message is MetricUpdatedEvent metricUpdatedEvent)
        {
            // Same pattern again, keyed by the metric entity id.
            foreach (var subscriptionId in _entityNotificationsRouter.GetSubscriptionsForMetricId(metricUpdatedEvent.MetricEntityId))
            {
                var subscription = GetAndRefreshSubscription(subscriptionId);
                if (subscription == null)
                {
                    Loggers.WebConsole.Warning("Subscription {SubscriptionId} not found when notifying about metric update {MetricId}",
                        subscriptionId, metricUpdatedEvent.MetricEntityId);
                    continue;
                }
                subscription.NotifyMetricValueUpdated(metricUpdatedEvent.Space, metricUpdatedEvent.SharedMemoryKey,
                    metricUpdatedEvent.MetricEntityId);
            }
        }
        else if (message is BoardUpdatedEvent boardUpdatedEvent)
        {
            // Board updates are matched by board id across all stored subscriptions rather than
            // through the router, and a rebuild does not refresh the TTL. Each rebuild failure is
            // logged on its own, so the remaining subscriptions still rebuild.
            var subscriptionsToRebuild = _subscriptions.GetValuesWhere(s => s.BoardId == boardUpdatedEvent.BoardId);
            foreach (var subscription in subscriptionsToRebuild)
            {
                try
                {
                    await subscription.RebuildAsync(CancellationToken.None);
                }
                catch (Exception ex)
                {
                    Loggers.WebConsole.Warning(ex, "Failed to rebuild subscription {SubscriptionId}", subscription.Id);
                }
            }
        }
    }
}
