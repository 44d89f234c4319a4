using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events.ConnectorEvents
{
    /// <summary>A shared connector of a space was deleted; what was kept for it in the space (its capsules) goes with it.</summary>
    [Serializable]
    public sealed class ConnectorDeletedEvent : ConnectorUserActionEventBase
    {
        public ConnectorDeletedEvent(InitiatorContext initiatorContext, IServerSpace space, string connectorName)
            : base(nameof(ConnectorDeletedEvent), initiatorContext, space, connectorName)
        {
        }
    }
}
