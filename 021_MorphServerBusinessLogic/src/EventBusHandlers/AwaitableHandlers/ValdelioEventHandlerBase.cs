/*
 * Supplies the shared base for the awaitable command handlers. Its Q helper runs one request
 * callback and reports the outcome back on the request's awaitable.
 */
using System.Runtime.CompilerServices;

using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.EventBusHandlers.AwaitableHandlers;

public abstract class ValdelioEventHandlerBase<T> : QueuedSingleAwaitableEventHandlerBase<T>
    where T : EventBase
{
    protected ValdelioEventHandlerBase(IMailboxQueue<T> queue, IServerLogger directLogger, IEventBusService eventBus)
        : base(queue, directLogger, eventBus)
    {
    }

    /// <summary>
    /// The in modifier makes TRequestData contravariant, so a callback taking a base type of the
    /// request can be bound.
    /// </summary>
    protected delegate Task<TResultData> QCallback<TResultData, in TRequestData>(InitiatorContext initiatorContext,
                                                                                 TRequestData requestData,
                                                                                 CancellationToken cancellationToken);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected static async Task Q<TResultData, TRequestData>(
        AwaitableRequest<TResultData, TRequestData> awaitableEvent,
        QCallback<TResultData, TRequestData> f)
    {
        // Cancellation is checked only once, before the callback starts, so a command cancelled
        // after this point still runs.
        if (awaitableEvent.CancellationToken.IsCancellationRequested)
        {
            awaitableEvent.TrySetCanceled();
            
            return;
        }
        
        // The callback gets CancellationToken.None, so the request's token cannot interrupt work
        // in progress. If f throws, TrySetResult is skipped and the exception propagates to the
        // caller.
        awaitableEvent.TrySetResult(await f(awaitableEvent.InitiatorContext, awaitableEvent.Request, CancellationToken.None)
            .ConfigureAwait(false));
    }
}
