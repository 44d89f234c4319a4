/*
 * Abstract base for queued, awaitable handlers of EventBase-derived events. It passes the queue,
 * logger and event bus straight to its base and adds an internal HandlingThreshold.
 */
using System;
using Morph.Server.FSLogic.Commands;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.EventBusHandlers;

[Serializable]
public abstract class ValdelioEventHandlerBaseF<TEvent> : QueuedSingleAwaitableEventHandlerBase<TEvent>
    where TEvent : Events.EventBase
{
    internal int HandlingThreshold;

    protected ValdelioEventHandlerBaseF(Interfaces.IMailboxQueue<TEvent> queue, Interfaces.IServerLogger directLogger, Interfaces.IEventBusService eventBus)
        : base(queue, directLogger, eventBus)
    {
    }
}
