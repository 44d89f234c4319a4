using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Connectors;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// The server's event bus: one mailbox that takes every event in turn, numbers it and posts it to the handlers
    /// that know its type; an event no handler knows goes to the handlers of <see cref="UnsupportedMessageEvent"/>.
    /// </summary>
    public sealed class EventBusService : IEventBusService
    {
        internal IServerLogger serverLogger;

        internal IEventIdSequenceGenerator sequencesGenerator;

        internal int _isShuttingDown;

        private readonly IEnumerable<IEventBusHandler> _handlers;

        private IDictionary<Type, IEventBusHandler[]> _handlersByType;

        private IEventBusHandler[] _unsupportedMessageHandlers;

        private int _isStarted;

        private readonly FSharpMailboxProcessor<EventBase> _inbox;

        public EventBusService(IEnumerable<IEventBusHandler> handlers, IServerLogger serverLogger, IEventIdSequenceGenerator sequencesGenerator)
        {
            this.serverLogger = serverLogger ?? throw new ArgumentNullException(nameof(serverLogger));
            this.sequencesGenerator = sequencesGenerator ?? throw new ArgumentNullException(nameof(sequencesGenerator));
            this._handlers = handlers ?? Enumerable.Empty<IEventBusHandler>();
            this._inbox = new FSharpMailboxProcessor<EventBase>(new EventBusFunctions.ProcessInboxFunction(this), FSharpOption<CancellationToken>.None);
        }

        /// <summary>
        /// The handlers are read when the first event comes, not in the constructor: the queued hubs take the bus in
        /// their own constructors, so the container can build them only once the bus stands. Events posted meanwhile
        /// wait in the inbox.
        /// </summary>
        private void EnsureStarted()
        {
            if (Interlocked.CompareExchange(ref this._isStarted, 1, 0) != 0) return;

            // Each handler is listed under every message type it knows, in the order the handlers were given.
            this._handlersByType = this._handlers
                .SelectMany(h => EventBusFunctions.KnownTypePairs<IEventBusHandler>.Instance.Invoke(h))
                .GroupBy(pair => EventBusFunctions.TypeSelector<IEventBusHandler>.Instance.Invoke(pair))
                .Select(group => EventBusFunctions.HandlerArrayBuilder<IEventBusHandler>.Instance.Invoke(Tuple.Create(group.Key, (IEnumerable<Tuple<IEventBusHandler, Type>>)group)))
                .ToDictionary(t => t.Item1, t => t.Item2);
            this._unsupportedMessageHandlers = this._handlersByType.TryGetValue(typeof(UnsupportedMessageEvent), out var fallback)
                ? fallback
                : Array.Empty<IEventBusHandler>();
            this._inbox.Start();
        }

        internal FSharpAsync<T> agnetActionBlock<T>(FSharpMailboxProcessor<EventBase> inbox) =>
            EventBusFunctions.ProcessEventsAsync<T>(this, inbox, this._handlersByType, this._unsupportedMessageHandlers, null);

        public void EnqueueEvent(EventBase evnt)
        {
            if (evnt == null) throw new ArgumentNullException(nameof(evnt));
            this.EnsureStarted();
            this._inbox.Post(evnt);
        }

        /// <summary>
        /// The command's handler completes the returned task; a command no handler knows is failed by the fallback
        /// handler.
        /// </summary>
        public Task<AwaitableCommandResult<TResultData>> AwaitCommand<TResultData>(AwaitableCommandBase<TResultData> evnt)
        {
            if (evnt == null) throw new ArgumentNullException(nameof(evnt));
            evnt.taskCompletionSource = new TaskCompletionSource<AwaitableCommandResult<TResultData>>(TaskCreationOptions.RunContinuationsAsynchronously);
            this.EnsureStarted();
            this._inbox.Post(evnt);
            return evnt.taskCompletionSource.Task;
        }

        /// <summary>
        /// From now on events reach only the handlers that do not stop on shutdown, and unknown events are dropped.
        /// </summary>
        public void BeginShutdown() => Volatile.Write(ref this._isShuttingDown, 1);
    }
}
