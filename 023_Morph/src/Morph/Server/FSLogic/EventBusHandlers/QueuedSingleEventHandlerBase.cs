using System;
using System.Threading.Tasks;

using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.FSLogic.EventBusHandlers
{
    /// <summary>
    /// An event bus handler with a mailbox of its own: the bus posts an event into the queue (Post), the
    /// queue hands it one event at a time (HandleAsync), and a failing event is logged and dropped
    /// (HandleException), so one bad event never stops the handler.
    /// </summary>
    public abstract class QueuedSingleEventHandlerBase<TEvent> : ICanConsumeAsync<TEvent>, IConsumer, IEventBusHandler
        where TEvent : EventBase
    {
        protected QueuedSingleEventHandlerBase(IMailboxQueue<TEvent> queue, IServerLogger directLogger, IEventBusService eventBus)
        {
            this.Queue = queue ?? throw new ArgumentNullException(nameof(queue));
            this.Logger = directLogger ?? throw new ArgumentNullException(nameof(directLogger));
            this.EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            this.Pipe = new EventBusPipe(this.HandlerName, eventBus);
            this.Queue.SetConsumer(this);
        }

        protected IMailboxQueue<TEvent> Queue { get; }

        protected IServerLogger Logger { get; }

        protected IEventBusService EventBus { get; }

        protected EventBusPipe Pipe { get; }

        protected string HandlerName => this.GetType().Name;

        public virtual Type[] KnownMessageTypes => new[] { typeof(TEvent) };

        /// <summary>
        /// The bus posts only the types listed in KnownMessageTypes; each is queued, so the bus never waits on the
        /// handler.
        /// </summary>
        public void Post(EventBase message)
        {
            if (message is TEvent evnt)
            {
                this.Queue.Enqueue(evnt);
            }
        }

        public abstract Task HandleAsync(TEvent message);

        public virtual Task HandleException(TEvent message, Exception ex)
        {
            this.LogException(message, ex);
            return Task.CompletedTask;
        }

        public virtual void LogException(TEvent evnt, Exception ex)
        {
            this.Logger.LogException(ex, $"Handler {this.HandlerName}(): Error occured during processing {evnt?.GetType().Name}() message.");
        }
    }
}
