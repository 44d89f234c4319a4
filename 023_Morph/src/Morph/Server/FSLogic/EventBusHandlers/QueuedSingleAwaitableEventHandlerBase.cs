/*
 * Handles failures of queued events by logging each one and, when the event is an awaitable
 * command, handing the exception to that command; other event types are only logged.
 */
using System;
using System.Threading.Tasks;

using Morph.Scheduler;

using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

using Morph.Server.FSLogic.ServiceObjects;
using Morph.Server.FSLogic.Execution;
using Morph.Server.FSLogic.ServiceObjects.Messaging;
using Morph.Server.FSLogic.ServiceObjects.Messaging.Publication;
using Morph.Server.FSLogic.Core;
using Morph.Server.FSLogic.EventBusContracts;

namespace Morph.Server.FSLogic.EventBusHandlers
{
    public abstract class QueuedSingleAwaitableEventHandlerBase<TEvent> : QueuedSingleEventHandlerBase<TEvent>
        where TEvent : EventBase
    {
        protected QueuedSingleAwaitableEventHandlerBase(IMailboxQueue<TEvent> queue, IServerLogger directLogger, IEventBusService eventBus)
            : base(queue, directLogger, eventBus)
        {
        }

        public override void LogException(TEvent evnt, Exception ex)
        {
            // The message names the handler, the runtime event type and the event's eventName, so
            // an error can be traced to one event.
            string text = $"Handler {HandlerName}(): Error occured during processing {evnt.GetType().Name}() message. Event name: {evnt.eventName}()";
            Pipe.enqueueLogEvent(LogObject.NewException(LogLevel.Error, ex, text));
        }

        /// <summary>
        /// Completes synchronously; logging always runs before the command is given the exception.
        /// </summary>
        public override Task HandleException(TEvent message, Exception ex)
        {
            LogException(message, ex);

            // The type test is the only branch; events that are not awaitable commands fall
            // through unchanged.
            if (message is AwaitableCommandBase command)
            {
                command.TrySetException(ex);
            }
            // other messages: ignore, no processing supported
            return Task.CompletedTask;
        }
    }
}
