using System;

using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// A message of the server's event bus; it records when it was raised.
    /// </summary>
    [Serializable]
    public abstract class EventBase
    {
        protected EventBase()
        {
            this.Timestamp = DateTime.UtcNow;
        }

        /// <summary>When the event was raised (UTC).</summary>
        public DateTime Timestamp { get; }
    }

    /// <summary>
    /// An event the server raises by itself (no user or API caller behind it).
    /// </summary>
    [Serializable]
    public abstract class SystemEventBase : EventBase
    {
        protected SystemEventBase()
        {
        }
    }

    /// <summary>
    /// An event raised on behalf of an initiator; it carries the initiator's context.
    /// </summary>
    [Serializable]
    public abstract class EventBaseWithInitiator : EventBase
    {
        internal InitiatorContext initiatorContext;

        protected EventBaseWithInitiator()
        {
        }

        protected EventBaseWithInitiator(InitiatorContext initiatorContext)
        {
            this.initiatorContext = initiatorContext;
        }

        public InitiatorContext InitiatorContext => this.initiatorContext;
    }
}
