using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    // The start and the end of a space's life, as the feature configuration hubs (tasks, catalog, API
    // server, web automation, SFTP server) handle them, and a change of its connectors repository.

    /// <summary>A space was created.</summary>
    [Serializable]
    public sealed class SpaceCreatedEvent : SpaceEventBase
    {
        public SpaceCreatedEvent(string spaceName)
            : base(spaceName)
        {
        }
    }

    /// <summary>A space is going away (removed or switched off); its services end with it.</summary>
    [Serializable]
    public sealed class SpaceFinalizationEvent : SpaceEventBase
    {
        public SpaceFinalizationEvent(IServerSpace space)
            : base(space.Name)
        {
            this.Space = space;
        }

        public IServerSpace Space { get; }
    }

    /// <summary>A space was deleted; what its services kept for it goes with it.</summary>
    [Serializable]
    public sealed class SpaceDeletedEvent : SpaceEventBase
    {
        public SpaceDeletedEvent(IServerSpace space)
            : base(space.Name)
        {
            this.Space = space;
        }

        public IServerSpace Space { get; }
    }

    /// <summary>The shared connectors repository of a space changed; what was read from it is stale.</summary>
    [Serializable]
    public sealed class RepositoryChangedEvent : SpaceEventBase
    {
        public RepositoryChangedEvent(IServerSpace space)
            : base(space.Name)
        {
            this.Space = space;
        }

        public IServerSpace Space { get; }
    }
}

