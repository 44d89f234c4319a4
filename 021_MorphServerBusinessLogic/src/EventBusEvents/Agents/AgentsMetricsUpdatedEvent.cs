namespace Morph.Server.BusinessLogic.EventBusEvents.Agents
{
    /// <summary>
    /// Triggers a memory usage refresh in the self-check hub; it carries no data.
    /// </summary>
    public sealed class AgentsMetricsUpdatedEvent: AgentsEventBase
    {
        public AgentsMetricsUpdatedEvent() { }
    }
}
