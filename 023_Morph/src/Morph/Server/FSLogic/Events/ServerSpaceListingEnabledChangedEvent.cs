using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// Raised when the server setting that lists the spaces to their visitors is switched.
    /// </summary>
    public sealed class ServerSpaceListingEnabledChangedEvent : EventBaseWithInitiator
    {
        public ServerSpaceListingEnabledChangedEvent(InitiatorContext initiatorContext, bool oldValue, bool newValue)
            : base(initiatorContext)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public bool OldValue { get; }

        public bool NewValue { get; }
    }
}
