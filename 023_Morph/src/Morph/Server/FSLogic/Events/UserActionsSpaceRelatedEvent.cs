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
        internal IServerSpace bco;

        protected UserActionsSpaceRelatedEvent()
        {
        }

        protected UserActionsSpaceRelatedEvent(string eventName, InitiatorContext initiatorContext, IServerSpace space)
            : base(eventName, "events", initiatorContext)
        {
            this.bco = space;
        }

        /// <summary>The user (or caller) who took the action.</summary>
        internal InitiatorContext bcn => this.initiatorContext;

        /// <summary>The space the journal records the action in.</summary>
        IServerSpace IHasServerSpace.Space => this.bco;
    }
}
