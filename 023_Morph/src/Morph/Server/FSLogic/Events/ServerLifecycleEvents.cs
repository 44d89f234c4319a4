using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// The server's core services run (the step before the spaces are loaded).
    /// </summary>
    [Serializable]
    public sealed class ServerCoreServicesStartedEvent : EventBaseWithInitiator
    {
        public ServerCoreServicesStartedEvent(InitiatorContext initiatorContext)
            : base(initiatorContext)
        {
        }
    }

    /// <summary>
    /// The server started: its spaces are loaded and it serves requests.
    /// </summary>
    [Serializable]
    public sealed class ServerStartedEvent : EventBaseWithInitiator
    {
        public ServerStartedEvent(InitiatorContext initiatorContext)
            : base(initiatorContext)
        {
        }
    }

    /// <summary>
    /// The server began to stop.
    /// </summary>
    [Serializable]
    public sealed class ServerStoppingEvent : EventBaseWithInitiator
    {
        public ServerStoppingEvent(InitiatorContext initiatorContext)
            : base(initiatorContext)
        {
        }
    }
}
