/*
 * Drives the issues lifecycle service from data catalog events: it starts the service when the
 * catalog core starts, and tells it whenever a space's catalog switches between active and
 * inactive. A concurrent dictionary keyed by space name keeps the last active flag per space, so
 * repeated states of the same space do not produce repeated notifications.
 */
using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using System.Collections.Concurrent;

namespace Morph.Server.BusinessLogic.EventBusHandlers;

/// <summary>
/// Событийная шина стадий жизненных событий для подсистемы задач и проблем.
/// </summary>
public sealed class IssuesLifecycleEventHub : QueuedSingleEventHandlerBase<EventBase>
{
    private readonly IIssuesLifecycleService _issuesLifecycleService;

    /// <summary>
    /// Holds true for spaces whose catalog was last seen operating or reloading.
    /// </summary>
    private ConcurrentDictionary<string, bool> _catalogTrackingState = new ConcurrentDictionary<string, bool>();

    /// <summary>
    /// ctor
    /// </summary>
    public IssuesLifecycleEventHub(IMailboxQueue<EventBase> queue, IServerLogger directLogger, IEventBusService eventBus, IIssuesLifecycleService issuesLifecycleService)
        : base(queue, directLogger, eventBus)
    {
        _issuesLifecycleService = issuesLifecycleService;
    }

    /// <inheritdoc />
    public override async Task HandleAsync(EventBase message)
    {
        switch (message)
        {
            case DataCatalogServiceCoreStartedEvent:
                await _issuesLifecycleService.StartAsync().ConfigureAwait(false);

                break;

            case DataCatalogSpaceFeatureStateChanged eData:
                var isActive = eData.Data.newState.IsOperating || eData.Data.newState.IsReloading;
                var wasAdded = false;

                // The first sighting of a space always notifies, after AddOrUpdate returns; later
                // sightings notify only on a change. For example, Operating then Reloading gives
                // one notice, and a third state that is neither adds a second one with false.
                _catalogTrackingState.AddOrUpdate(
                     eData.Data.spaceName,
                     _ => { wasAdded = true; return isActive; },
                     (key, oldValue) =>
                     {
                         if (isActive != oldValue)
                         {
                             _issuesLifecycleService.NotifyCatalogStateChanged(key, isActive);
                         }

                         return isActive;
                     });

                if (wasAdded)
                {
                    _issuesLifecycleService.NotifyCatalogStateChanged(eData.Data.spaceName, isActive);
                }

                break;
        }

        return;
    }

    /// <inheritdoc />
    public override Type[] KnownMessageTypes =>
        new[]
        {
            typeof(DataCatalogServiceCoreStartedEvent),
            typeof(DataCatalogSpaceFeatureStateChanged)
        };
}
