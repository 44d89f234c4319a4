using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers;

/// <summary>
/// Special event hub for that handles events ignored at higher level of event handling (namely: at Core -> CS communication).
/// These events can be ignored only due to server-specific actions and does not indicate potential lack of data and/or error. All such
/// events have the special "Propagatable" interface applied.
/// </summary>
public class IgnoredCsMessagesEventHub : QueuedSingleEventHandlerBase<EventBase>
{
    /// <inheritdoc />
    public IgnoredCsMessagesEventHub(IMailboxQueue<EventBase> queue, IServerLogger directLogger, IEventBusService eventBus) : base(queue, directLogger, eventBus)
    {
    }

    /// <inheritdoc />
    public override Task HandleAsync(EventBase message)
    {
        // Accepting and discarding the event is the whole purpose; it keeps such events from
        // counting as unhandled.
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public override Type[] KnownMessageTypes => Array.Empty<Type>();
}
