/*
 * Event signalling that the set of agents changed; carries no data.
 */
namespace Morph.Server.BusinessLogic.EventBusEvents.Agents
{
    public sealed class AgentsCollectionChangedEvent: AgentsEventBase
    {
        public AgentsCollectionChangedEvent() { }
    }
}
