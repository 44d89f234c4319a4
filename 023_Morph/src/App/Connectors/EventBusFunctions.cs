/*
 * Runs the event bus's message loop on an F# mailbox processor. Each received event gets a
 * sequence number as its event id. It is then routed by its exact runtime type to the handlers
 * registered for that type, and dispatched through a HandlerDispatcher. Events whose type has no
 * registration are wrapped in UnsupportedMessageEvent and sent to a fallback handler set. During
 * shutdown, handlers marked IStopOnServerShutdown are skipped and unsupported events are dropped.
 * An exception from one message is logged and the loop moves on to the next; small function
 * classes pair handlers with their known message types to build (type, handlers[]) entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;
using Unit = Microsoft.FSharp.Core.Unit;

namespace App.Connectors;

internal static partial class EventBusFunctions
{
    internal static FSharpFunc<EventBase, Unit> CreateDispatcher(EventBusService @this, IEventBusHandler[] handlers)
    {
        return new HandlerDispatcher(handlers, @this);
    }

    internal static FSharpAsync<Unit> LogException(EventBusService @this, Exception ex)
    {
        @this.serverLogger.LogException(ex, "EventsService exception");
        // Returning an empty async lets the TryWith handler absorb the exception, so the Bind that
        // follows still runs the next loop iteration.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }

    /// <summary>
    /// Generate message loop.
    /// </summary>
    internal static FSharpAsync<TResult> ProcessEventsAsync<TResult>(
        EventBusService @this,
        FSharpMailboxProcessor<EventBase> inbox,
        IDictionary<Type, IEventBusHandler[]> taskEventsProcessors,
        IEventBusHandler[] nonSupportedHandler,
        Unit unitVar0)
    {
        var builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
        // Delay defers the Receive until the async is started, so building the loop does no work
        // and each iteration is created only when the previous one reaches it.
        return builder.Delay(
            FSharpFunc<Unit, FSharpAsync<TResult>>.FromConverter(loopUnit =>
            {
                var receive = inbox.Receive(null);
                return builder.Bind(receive,
                    FSharpFunc<EventBase, FSharpAsync<TResult>>.FromConverter(incomingMessage =>
                    {
                        var processMessage = builder.TryWith(
                            builder.Delay(FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(dispatchUnit =>
                            {
                                // The number is taken before routing, so messages that end up with
                                // no handler, or that are dropped during shutdown, still use up a
                                // sequence number.
                                var messageSequenceNr = @this.sequencesGenerator.GenerateNext(incomingMessage._timestamp);

                                incomingMessage._eventId = FSharpOption<long>.Some(messageSequenceNr);
                                // Volatile.Read picks up a flag set from another thread; the value
                                // 1 means shutdown has begun.
                                var isShutingDown = Volatile.Read(ref @this._isShuttingDown) == 1;

                                // The lookup uses the exact runtime type, so a subclass of a
                                // registered event type matches only if it is registered itself.
                                if (taskEventsProcessors.TryGetValue(incomingMessage.GetType(), out var handlers))
                                {
                                    if (isShutingDown)
                                        handlers = handlers.Where(h => h is not IStopOnServerShutdown).ToArray();
                                    // If shutdown filtering removed every handler, the event is
                                    // silently skipped.
                                    if (handlers.Length > 0)
                                        CreateDispatcher(@this, handlers).Invoke(incomingMessage);
                                }
                                else if (!isShutingDown)
                                {
                                    // The wrapper keeps the original event so the fallback
                                    // handlers can inspect what arrived.
                                    var unsupportedMessage = new UnsupportedMessageEvent(incomingMessage);
                                    CreateDispatcher(@this, nonSupportedHandler).Invoke(unsupportedMessage);
                                }

                                return builder.Zero();
                            })),
                            FSharpFunc<Exception, FSharpAsync<Unit>>.FromConverter(ex => LogException(@this, ex)));

                        // The next iteration is bound after processMessage, so messages are
                        // handled strictly one at a time in arrival order, and a failed message
                        // still leads to the next Receive.
                        var computation2 = builder.Delay(
                            FSharpFunc<Unit, FSharpAsync<TResult>>.FromConverter(nextUnit =>
                                ProcessEventsAsync<TResult>(@this, inbox, taskEventsProcessors, nonSupportedHandler, null)));

                        return builder.Bind(processMessage,
                            FSharpFunc<Unit, FSharpAsync<TResult>>.FromConverter(doneUnit => computation2));
                    }));
            }));
    }

    [Serializable]
    internal sealed class HandlerSelector<T> : FSharpFunc<Tuple<T, Type>, T> where T : IHasKnowMessageTypes
    {
        internal HandlerSelector()
        {
        }

        public override T Invoke(Tuple<T, Type> x)
        {
            // Drops the type from a (handler, type) pair, keeping only the handler.
            return x.Item1;
        }

        internal static readonly HandlerSelector<T> Instance = new HandlerSelector<T>();
    }

    [Serializable]
    internal sealed class HandlerArrayBuilder<T> : FSharpFunc<Tuple<Type, IEnumerable<Tuple<T, Type>>>, Tuple<Type, T[]>> where T : IHasKnowMessageTypes
    {
        internal HandlerArrayBuilder()
        {
        }

        public override Tuple<Type, T[]> Invoke(Tuple<Type, IEnumerable<Tuple<T, Type>>> tupledArg)
        {
            var type = tupledArg.Item1;
            var pairs = tupledArg.Item2;
            // Turns one group of (handler, type) pairs into its key type and the array of those
            // handlers. For example, two pairs (A, T) and (B, T) under key T give (T, [A, B]).
            return new Tuple<Type, T[]>(type, ArrayModule.OfSeq(SeqModule.Map(HandlerSelector<T>.Instance, pairs)));
        }

        internal static readonly HandlerArrayBuilder<T> Instance = new HandlerArrayBuilder<T>();
    }

    [Serializable]
    internal sealed class TypeSelector<T> : FSharpFunc<Tuple<T, Type>, Type> where T : IHasKnowMessageTypes
    {
        internal TypeSelector()
        {
        }

        public override Type Invoke(Tuple<T, Type> tupledArg)
        {
            // Picks the message type out of a pair, suitable as a grouping key.
            return tupledArg.Item2;
        }

        internal static readonly TypeSelector<T> Instance = new TypeSelector<T>();
    }

    [Serializable]
    internal sealed class PairWithType<T> : FSharpFunc<Type, Tuple<T, Type>> where T : IHasKnowMessageTypes
    {
        public T Value;

        internal PairWithType(T value)
        {
            Value = value;
        }

        public override Tuple<T, Type> Invoke(Type t)
        {
            return new Tuple<T, Type>(Value, t);
        }
    }

    [Serializable]
    internal sealed class KnownTypePairs<T> : FSharpFunc<T, IEnumerable<Tuple<T, Type>>> where T : IHasKnowMessageTypes
    {
        internal KnownTypePairs()
        {
        }

        public override IEnumerable<Tuple<T, Type>> Invoke(T x)
        {
            Type[] knownTypes = x.KnownMessageTypes;
            // Emits one (handler, type) pair per known message type, so a handler declaring three
            // types produces three pairs and appears under each type.
            return SeqModule.Map(new PairWithType<T>(x), knownTypes);
        }

        internal static readonly KnownTypePairs<T> Instance = new KnownTypePairs<T>();
    }

    [Serializable]
    internal sealed partial class ProcessInboxFunction : FSharpFunc<FSharpMailboxProcessor<EventBase>, FSharpAsync<Unit>>
    {
        public EventBusService @this;

        public override FSharpAsync<Unit> Invoke(FSharpMailboxProcessor<EventBase> inbox)
        {
            // Hands the inbox to the service's loop-building member, which the mailbox processor
            // runs as its body.
            return @this.agnetActionBlock<Unit>(inbox);
        }
    }

    [Serializable]
    internal sealed partial class HandlerDispatcher : FSharpFunc<EventBase, Unit>
    {
        public IEventBusHandler[] handlers;

        public EventBusService @this;
    }
}
