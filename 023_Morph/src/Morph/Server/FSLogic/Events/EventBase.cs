using System;

using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// A message of the server's event bus; it records when it was raised, and the bus numbers it when it takes it.
    /// </summary>
    [Serializable]
    public abstract class EventBase
    {
        internal DateTime _timestamp;

        /// <summary>The sequence number the event bus gives the event when it dequeues it (None before).</summary>
        internal FSharpOption<long> _eventId;

        /// <summary>The event's name as the journal records it (for example "issue.updated").</summary>
        internal string eventName;

        /// <summary>The event's category as the journal records it (for example "computation.events").</summary>
        internal string eventCategory;

        protected EventBase()
        {
            this._timestamp = DateTime.UtcNow;
        }

        protected EventBase(string eventName, string eventCategory)
            : this()
        {
            this.eventName = eventName;
            this.eventCategory = eventCategory;
        }

        /// <summary>When the event was raised (UTC).</summary>
        public DateTime Timestamp => this._timestamp;

        /// <summary>The event's sequence number; the bus sets it before any handler sees the event.</summary>
        public long EventId => this._eventId.Value;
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

        protected EventBaseWithInitiator(string eventName, string eventCategory, InitiatorContext initiatorContext)
            : base(eventName, eventCategory)
        {
            this.initiatorContext = initiatorContext;
        }

        public InitiatorContext InitiatorContext => this.initiatorContext;
    }
}
