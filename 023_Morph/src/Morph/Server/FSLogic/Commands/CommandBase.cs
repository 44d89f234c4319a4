using System;
using Morph.Server.FSLogic.Events;

namespace Morph.Server.FSLogic.Commands
{
    /// <summary>
    /// A command sent through the event bus: queued like any event (IEventBusPipe.EnqueueEvent) and carried
    /// out by the handler that registers its type; unlike an awaitable command, nobody waits for its result.
    /// </summary>
    [Serializable]
    public abstract class CommandBase : EventBase
    {
        protected CommandBase()
        {
        }
    }
}
