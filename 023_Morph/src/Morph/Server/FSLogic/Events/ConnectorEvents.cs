using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events.ConnectorEvents
{
    /// <summary>A shared connector of a space was deleted; what was kept for it in the space (its capsules) goes with it.</summary>
    [Serializable]
    public sealed class ConnectorDeletedEvent : SpaceEventBase
    {
        public ConnectorDeletedEvent(IServerSpace space)
            : base(space.Name)
        {
            this.Space = space;
        }

        public IServerSpace Space { get; }
    }
}
