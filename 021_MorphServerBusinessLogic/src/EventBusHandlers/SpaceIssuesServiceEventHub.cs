/*
 * Passes issue created, updated and deleted events to the notifications service along with the
 * owning space's name. Create and update send the whole issue, while delete sends only its id. The
 * work is synchronous, and the method returns a completed task.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Boards.Issues.Events;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.EventBusHandlers;

public sealed class SpaceIssuesServiceEventHub(
    IMailboxQueue<EventBase> queue,
    IServerLogger directLogger,
    IEventBusService eventBus,
    INotificationsService notificationsService
) : QueuedSingleEventHandlerBase<EventBase>(queue, directLogger, eventBus)
{
    private readonly INotificationsService _notificationsService = notificationsService;

    public override Task HandleAsync(EventBase message)
    {
        // Messages of any other type match no case and are dropped.
        switch (message)
        {
            case IssueCreatedEvent issueCreatedEvent:
                _notificationsService.IssueCreated(issueCreatedEvent.Space.Name, issueCreatedEvent.Issue);
                break;
            case IssueUpdatedEvent issueUpdatedEvent:
                _notificationsService.IssueUpdated(issueUpdatedEvent.Space.Name, issueUpdatedEvent.Issue);
                break;
            case IssueDeletedEvent issueDeletedEvent:
                _notificationsService.IssueDeleted(issueDeletedEvent.Space.Name, issueDeletedEvent.IssueId);
                break;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Lists exactly the three issue event types handled above.
    /// </summary>
    public override Type[] KnownMessageTypes =>
    [
        typeof(IssueCreatedEvent),
        typeof(IssueUpdatedEvent),
        typeof(IssueDeletedEvent)
    ];
}
