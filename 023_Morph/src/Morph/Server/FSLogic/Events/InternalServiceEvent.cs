using System;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// A message a server service posts through the event bus to its own handler (a named event of a category).
    /// </summary>
    [Serializable]
    public abstract class InternalServiceEvent : EventBase
    {
        protected InternalServiceEvent(string eventName, string eventCategory)
            : base(eventName, eventCategory)
        {
        }
    }
}
