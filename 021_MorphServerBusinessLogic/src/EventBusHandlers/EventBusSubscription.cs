/*
 * Adapts a queued single-event handler so that a delegate supplied later through SetConsumer
 * receives each event of type TEvent taken from the queue.
 */
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;

namespace Morph.Server.BusinessLogic.EventBusHandlers;

public sealed class EventBusSubscription<TEvent> :
    QueuedSingleEventHandlerBase<TEvent>, IEventBusSubscription<TEvent> where TEvent : EventBase
{
    private readonly IEventBusService _eventBus;
    private Func<TEvent, Task> _action;

    public EventBusSubscription(IMailboxQueue<TEvent> queue, IServerLogger directLogger, IEventBusService eventBus) : base(queue, directLogger, eventBus)
    {
        _eventBus = eventBus;
    }

    public override async Task HandleAsync(TEvent message)
    {
        // Events that arrive before SetConsumer is called are dropped, not held.
        if (_action != null)
        {
            await _action.Invoke(message);
        }
    }

    /// <summary>
    /// Replaces any earlier consumer; passing null stops delivery.
    /// </summary>
    public void SetConsumer(Func<TEvent,Task> action)
    {
        _action = action;
    }
}
