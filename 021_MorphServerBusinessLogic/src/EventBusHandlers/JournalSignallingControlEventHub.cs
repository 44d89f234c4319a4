/*
 * Tells the actions journal service that server features changed whenever a server license
 * re-evaluation reports that the license itself changed.
 */
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers;

public sealed class JournalSignallingControlEventHub : QueuedSingleEventHandlerBase<EventBase>
{
    private readonly IActionsJournalService _actionsJournalService;

    public JournalSignallingControlEventHub(IMailboxQueue<EventBase> queue, IServerLogger directLogger, IEventBusService eventBus, IActionsJournalService actionsJournalService) : base(queue, directLogger, eventBus)
    {
        _actionsJournalService = actionsJournalService;
    }

    public override Task HandleAsync(EventBase message)
    {
        switch (message)
        {
            // Re-evaluations with any other reason, and all other event types, match no case and
            // are ignored; the handler is synchronous and returns a completed task.
            case ServerLicenseReEvaluatedEvent { Reason.IsLicenseChanged : true }:
                _actionsJournalService.ServerFeaturesChanged();
                break;
        }

        return Task.CompletedTask;
    }

    public override Type[] KnownMessageTypes => new[]
    {
        typeof(ServerLicenseReEvaluatedEvent),
    };
}
