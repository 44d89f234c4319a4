/*
 * Routes memory-limit rule events from the event bus into the workload management service. The
 * queued base class hands each message to HandleAsync, which tells a triggered rule from a
 * released one by its concrete type. It passes that event's rule and rule context to the matching
 * service call. The hub keeps no state of its own, so the effect of repeated triggers or releases
 * depends only on how the service treats them.
 */
using Morph.Server.BusinessLogic.ComputingAgents;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    /// <summary>
    /// Stops allocation of scheduler tasks to agents with high memory usage.
    /// </summary>
    public class AgentWorkloadManagementEventHub : QueuedSingleEventHandlerBase<AgentWorkloadEventBase>, IStopOnServerShutdown
    {
        /// <summary>
        /// Receives every triggered and released rule, so all rule decisions for agent workload
        /// pass through this one service.
        /// </summary>
        private readonly IAgentsWorkloadManagementService _agentsWorkloadManagementService;

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="queue">Mailbox queue.</param>
        /// <param name="directLogger">Direct logger.</param>
        /// <param name="eventBus">Event bus service.</param>
        /// <param name="agentsWorkloadManagementService">Agents workload management service.</param>
        public AgentWorkloadManagementEventHub(
            IMailboxQueue<AgentWorkloadEventBase> queue,
            IServerLogger directLogger,
            IEventBusService eventBus,
            IAgentsWorkloadManagementService agentsWorkloadManagementService) :
            base(
                queue: queue,
                directLogger: directLogger,
                eventBus: eventBus)
        {
            _agentsWorkloadManagementService = agentsWorkloadManagementService;
        }

        /// <inheritdoc/>
        public override Task HandleAsync(AgentWorkloadEventBase message)
        {
            // The switch matches on the runtime type, so any other AgentWorkloadEventBase subtype,
            // or a null message, matches no case and is ignored.
            switch (message)
            {
                case AgentWorkloadRuleTriggeredEvent triggeredEvent:
                    // Both the rule and the context it fired in are passed, so the service can
                    // tell which rule applies to which agent situation.
                    _agentsWorkloadManagementService.ProcessTriggering(
                        triggeredEvent.Triggered.MemoryLimitRule,
                        triggeredEvent.Triggered.MemoryRuleContext);

                    break;
                case AgentWorkloadRuleReleasedEvent releasedEvent:
                    // A release goes to the same service as its trigger, so the two calls together
                    // undo one rule activation.
                    _agentsWorkloadManagementService.ProcessRelease(
                        releasedEvent.Released.MemoryLimitRule,
                        releasedEvent.Released.MemoryRuleContext);
                    break;
            }

            // The work finishes synchronously inside the service calls, so an already completed
            // task is returned.
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override System.Type[] KnownMessageTypes =>
            new[]
            {
                typeof(AgentWorkloadRuleTriggeredEvent),
                typeof(AgentWorkloadRuleReleasedEvent)
            };
    }
}
