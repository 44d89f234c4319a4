using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// The server settings were saved: the outgoing SSL settings now in force and those before
    /// (queued on every save, changed or not).
    /// </summary>
    [Serializable]
    public sealed class OutgoingSslSettingsUpdatedEvent : EventBaseWithInitiator
    {
        public OutgoingSslSettingsUpdatedEvent(InitiatorContext initiatorContext, OutgoingSslSettings newSsl, OutgoingSslSettings oldSsl)
            : base(initiatorContext)
        {
            this.New = newSsl;
            this.Old = oldSsl;
        }

        public OutgoingSslSettings New { get; }

        public OutgoingSslSettings Old { get; }
    }

    /// <summary>
    /// Listing the spaces was switched on or off in the server settings: the value before and after.
    /// </summary>
    [Serializable]
    public sealed class ServerSpaceListingEnabledChangedEvent : EventBaseWithInitiator
    {
        public ServerSpaceListingEnabledChangedEvent(InitiatorContext initiatorContext, bool oldValue, bool newValue)
            : base(initiatorContext)
        {
            this.Old = oldValue;
            this.New = newValue;
        }

        public bool Old { get; }

        public bool New { get; }
    }
}
