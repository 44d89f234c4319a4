/*
 * Emits an event once its time arrives, using one cancellable Task.Delay per user tag. A
 * dictionary maps each pending tag to its CancellationTokenSource, and a semaphore serialises
 * scheduling and cancelling. When a delay ends, its continuation removes and disposes the tag's
 * source and queues the event only if the delay ran to completion, so a cancelled tag emits
 * nothing.
 */
namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    using Morph.Server.BusinessLogic.Interfaces;
    using Morph.Server.FSLogic.Events;
    using Morph.Server.FSLogic.Interfaces;
    using Morph.Server.FSLogic.Services;
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;

    public class DelayedEventEmitterTask : IDelayedEventEmitter
    {
        private IEventBusPipe<DelayedEventEmitterTask> _eventBusPipe;

        /// <summary>
        /// Guards the check-then-add in EmitDelayedAsync and the lookup in CancelDelayedAsync; the
        /// delay continuation removes tags without taking it.
        /// </summary>
        private SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        private ConcurrentDictionary<string, CancellationTokenSource> _pendingTasks = new ConcurrentDictionary<string, CancellationTokenSource>();

        public DelayedEventEmitterTask(IEventBusService eventBusService)
        {
            if (eventBusService == null)
            {
                throw new ArgumentNullException(nameof(eventBusService));
            }

            this._eventBusPipe = new EventBusPipe<DelayedEventEmitterTask>(eventBusService);
        }

        public async Task EmitDelayedAsync(
            EventBase @event,
            DateTime emitOnUtc,
            string userTag)
        {
            await this._semaphoreSlim.WaitAsync().ConfigureAwait(false);

            try
            {
                // A tag that is already pending keeps its first event and time; the new request is
                // dropped.
                if (this._pendingTasks.ContainsKey(userTag))
                {
                    return;
                }

                // Delays under one second, including times already past, are raised to one second.
                // Example: an emitOnUtc 0.3 s ahead gives a 1 s delay, while one 5 s ahead stays
                // at 5 s.
                var delay = emitOnUtc - DateTime.UtcNow;

                if (delay.TotalSeconds < 1)
                {
                    delay = TimeSpan.FromSeconds(1);
                }

                var cancellationTokenSource = new CancellationTokenSource();
                var delayTask = Task.Delay(
                    delay: delay,
                    cancellationToken: cancellationTokenSource.Token);
                this._pendingTasks.TryAdd(userTag, cancellationTokenSource);

                // The continuation is not awaited, so the method returns once the delay is
                // scheduled. It also runs on cancellation, releasing the tag without emitting.
                delayTask
                    .ContinueWith(t =>
                    {
                        if (this._pendingTasks.TryRemove(
                                userTag,
                                out var cancellationTokenHolder))
                        {
                            cancellationTokenHolder.Dispose();
                        }

                        if (t.Status == TaskStatus.RanToCompletion)
                        {
                            this._eventBusPipe.EnqueueEvent(@event);
                        }
                    });
            }
            finally
            {
                this._semaphoreSlim.Release();
            }
        }

        public async Task CancelDelayedAsync(string userTag)
        {
            await this._semaphoreSlim.WaitAsync().ConfigureAwait(false);

            try
            {
                if (this._pendingTasks.TryGetValue(
                    userTag,
                    out var cancellationTokenSource))
                {
                    try
                    {
                        // Cancelling ends the delay task as Canceled, and its continuation then
                        // removes the tag.
                        cancellationTokenSource.Cancel();
                    }
                    catch (ObjectDisposedException)
                    {
                        // The continuation already completed and released the tag.
                    }
                }
            }
            finally
            {
                this._semaphoreSlim.Release();
            }
        }

        public bool IsTaskPending(string userTag)
        {
            // Read without the semaphore: true from scheduling until the continuation removes the
            // tag.
            if (userTag == null)
            {
                throw new ArgumentNullException(nameof(userTag));
            }

            return this._pendingTasks.ContainsKey(userTag);
        }
    }
}
