/*
 * Emits events after a given time by polling: a timer fires every second and queues each pending
 * event whose due time has passed. Scheduling and cancelling only add or remove entries keyed by
 * user tag. An event therefore goes out on the first tick at or after its due time, up to about a
 * second late.
 */
namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    using Morph.Server.BusinessLogic.Interfaces;
    using Morph.Server.FSLogic.Events;
    using Morph.Server.FSLogic.Interfaces;
    using Morph.Server.FSLogic.Services;
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class DelayedEventEmitter : IDelayedEventEmitter
    {
        private Timer _timer;

        private IEventBusPipe<DelayedEventEmitter> _eventBusPipe;
        private ConcurrentDictionary<string, DelayedEvent> _pendingEvents = new ConcurrentDictionary<string, DelayedEvent>();
        private readonly TimeSpan _triggerInterval = TimeSpan.FromSeconds(1);

        public DelayedEventEmitter(IEventBusService eventBusService)
        {
            if (eventBusService == null)
            {
                throw new ArgumentNullException(nameof(eventBusService));
            }

            this._eventBusPipe = new EventBusPipe<DelayedEventEmitter>(eventBusService);

            // The first tick comes one second after construction and then every second; the timer
            // runs from construction onward.
            this._timer = new Timer(this.TimerEventCallback, null, _triggerInterval, _triggerInterval);
        }

        private void TimerEventCallback(object state)
        {
            try
            {
                if (this._pendingEvents.Count == 0)
                {
                    return;
                }

                // The timer is paused while due events are sent and restarted in finally, so a
                // slow pass does not overlap the next tick. Any exception is swallowed inside the
                // callback.
                this._timer?.Change(-1, -1);
                try
                {
                    this.TriggerPendingEvents(DateTime.UtcNow);
                }
                finally
                {
                    this._timer?.Change(_triggerInterval, _triggerInterval);
                }
            }
            catch (Exception)
            {
            }
        }

        private void TriggerPendingEvents(DateTime utcNow)
        {
            // Keys are collected first and then removed one by one. A successful TryRemove means
            // each event is queued once, and a cancel that removed the tag first wins. Example:
            // with events due at 3 s and 7 s and a tick at 5 s, only the 3 s event is sent.
            var readyEventKeyToRemove = this._pendingEvents.Where(x => x.Value.EmitAfterUtc <= utcNow)
                .Select(x => x.Key)
                .ToArray();

            var l = readyEventKeyToRemove.Length;
            for (var i = 0; i < l; i++)
            {
                if (this._pendingEvents.TryRemove(readyEventKeyToRemove[i], out var eventToTrigger))
                {
                    this._eventBusPipe.EnqueueEvent(eventToTrigger.Event);
                }
            }
        }

        public Task EmitDelayedAsync(EventBase @event, DateTime emitOnUtc, string userTag)
        {
            // An existing tag keeps its first event; a null event throws from the DelayedEvent
            // constructor before anything is added.
            this._pendingEvents.TryAdd(userTag, new DelayedEvent(@event, emitOnUtc));

            return Task.CompletedTask;
        }

        public Task CancelDelayedAsync(string userTag)
        {
            // An unknown or already emitted tag is a no-op.
            this._pendingEvents.TryRemove(userTag, out var _);

            return Task.CompletedTask;
        }

        public bool IsTaskPending(string userTag)
        {
            if (userTag == null)
            {
                throw new ArgumentNullException(nameof(userTag));
            }

            return this._pendingEvents.ContainsKey(userTag);
        }

        private class DelayedEvent
        {
            public EventBase Event { get; }

            public DateTime EmitAfterUtc { get; }

            public DelayedEvent(EventBase @event, DateTime emitAfterUtc)
            {
                Event = @event ?? throw new ArgumentNullException(nameof(@event));
                EmitAfterUtc = emitAfterUtc;
            }
        }
    }
}
