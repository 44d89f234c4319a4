using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// Raised when the server settings are saved, with the outgoing SSL settings before and after;
    /// the agents are handed the new ones.
    /// </summary>
    public sealed class OutgoingSslSettingsUpdatedEvent : EventBaseWithInitiator
    {
        public OutgoingSslSettingsUpdatedEvent(InitiatorContext initiatorContext, OutgoingSslSettings newSsl, OutgoingSslSettings oldSsl)
            : base(initiatorContext)
        {
            New = newSsl;
            Old = oldSsl;
        }

        public OutgoingSslSettings New { get; }

        public OutgoingSslSettings Old { get; }
    }
}
