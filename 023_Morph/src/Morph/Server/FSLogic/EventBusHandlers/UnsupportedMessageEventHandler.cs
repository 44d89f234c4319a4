using System;

namespace Morph.Server.FSLogic.EventBusHandlers;

// Design note: we allow unsupported messages to be put into the queue though they are unsupported
// (e.g.: <see cref="Morph.Server.FSLogic.Events.UnsupportedMessageEvent"/>)
//
// This is our choice how to handle messages that are unsupported, that is to process them only indirectly.
//
// Another option would have been to define a separate message type that is handled internally by the base class:
// - enqueuing and polling them
// - processing them in only special instances of <see cref="QueuedMultiEventHandlerBase&lt;TEventEnvelope&gt;"/>
// - peeking them

[Serializable]
public sealed class UnsupportedMessageEventHandler : QueuedSingleEventHandlerBase<Morph.Server.FSLogic.Events.UnsupportedMessageEvent>
{
    public UnsupportedMessageEventHandler(Interfaces.IMailboxQueue<Morph.Server.FSLogic.Events.UnsupportedMessageEvent> queue, Interfaces.IServerLogger directLogger, Interfaces.IEventBusService eventBus)
        : base(queue, directLogger, eventBus)
    {
    }

    public override System.Threading.Tasks.Task HandleAsync(Morph.Server.FSLogic.Events.UnsupportedMessageEvent env)
    {
        // Only awaitable commands have a waiter; any other unsupported message is dropped without
        // logging.
        if (env.Event is Morph.Server.FSLogic.Events.AwaitableCommandBase cmdAwaitable)
        {
            var @event = env.Event;
            var error = $"This kind of command ({@event.GetType().Name})  has no handler.";
            Logger.LogError(error);
            // Fails the waiting command with the logged text, so its awaiter gets an error instead
            // of waiting on a handler that doesn't exist.
            cmdAwaitable.TrySetException(new Exception(error));
        }

        // Nothing here is asynchronous, so a completed task is returned.
        return System.Threading.Tasks.Task.CompletedTask;
    }
}
