/*
 * Common base placing agent events under the system event type.
 */
using Morph.Server.FSLogic.Events;

namespace Morph.Server.BusinessLogic.EventBusEvents.Agents
{
    public abstract class AgentsEventBase : SystemEventBase
    {
        protected AgentsEventBase() { }
    }
}
