using System;
using System.Threading.Tasks;
using Morph.Server.FSLogic.ActionsJournal;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers;

/// <summary>
/// Journals each finished computation (the finished workflows of the journal), as the user actions hub
/// journals the user actions: the record goes to the journal service's queue.
/// </summary>
public sealed class JournalComputationsEventHandlerHub : QueuedSingleEventHandlerBase<ComputationFinishedEvent>
{
    private readonly IActionsJournalService _actionsJournalService;

    public JournalComputationsEventHandlerHub(IMailboxQueue<ComputationFinishedEvent> queue, IServerLogger directLogger, IEventBusService eventBus, IActionsJournalService actionsJournalService) : base(queue, directLogger, eventBus)
    {
        _actionsJournalService = actionsJournalService;
    }

    public override Task HandleAsync(ComputationFinishedEvent message) =>
        _actionsJournalService.EnqueueEventRecordAsync(ComputationFinishedEventSerializer.ToJournalEventFullRecord(message));

    public override Type[] KnownMessageTypes => new[] { typeof(ComputationFinishedEvent) };
}
