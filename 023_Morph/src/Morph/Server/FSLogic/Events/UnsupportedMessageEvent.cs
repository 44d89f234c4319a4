using System;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// Wraps an event that no handler of the event bus knows, so that the bus can hand it to the fallback handler.
    /// </summary>
    [Serializable]
    public sealed class UnsupportedMessageEvent : EventBase
    {
        public UnsupportedMessageEvent(EventBase @event)
        {
            this.Event = @event;
        }

        public EventBase Event { get; }
    }
}
