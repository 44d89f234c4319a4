using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// An action a user took in a space; the journal records it under the user actions category ("events"), with the
    /// user and the space.
    /// </summary>
    [Serializable]
    public abstract class UserActionsSpaceRelatedEvent : EventBaseWithContext, IHasServerSpace
    {
        /// <summary>The space the action was taken in.</summary>
        internal IServerSpace space;

        protected UserActionsSpaceRelatedEvent()
        {
        }

        protected UserActionsSpaceRelatedEvent(string eventName, InitiatorContext initiatorContext, IServerSpace space)
            : base(eventName, "events", initiatorContext)
        {
            this.space = space;
        }

        /// <summary>The space the journal records the action in.</summary>
        IServerSpace IHasServerSpace.Space => this.space;
    }
}
