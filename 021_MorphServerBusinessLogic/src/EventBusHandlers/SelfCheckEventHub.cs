/*
 * Reacts to agent metric reports arriving on the system event queue. When an
 * AgentsMetricsUpdatedEvent arrives, it asks the memory usage service to recompute usage and
 * publishes the result as a RAMUsageUpdatedEvent on the event bus. Other system events pass
 * through untouched.
 */
using Morph.Server.BusinessLogic.EventBusEvents.Agents;
using Morph.Server.BusinessLogic.EventBusEvents.SelfCheck;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    public sealed class SelfCheckEventHub : QueuedSingleEventHandlerBase<SystemEventBase>
    {
        private readonly IEventBusService _eventBus;
        private readonly IAgentsMemoryUsageService _agentsMemoryUsageService;

        public SelfCheckEventHub(
            IMailboxQueue<SystemEventBase> queue,
            IServerLogger directLogger,
            IEventBusService eventBus,
            IAgentsMemoryUsageService agentsMemoryUsageService
        )
            : base(queue, directLogger, eventBus)
        {
            _eventBus = eventBus;
            _agentsMemoryUsageService = agentsMemoryUsageService;
        }

        public override Task HandleAsync(SystemEventBase message)
        {
            switch (message)
            {
                // The event's own metrics are not read here; the figures come from the service
                // refresh.
                case AgentsMetricsUpdatedEvent e:
                    AgentsMemoryUsageInfo agentsMemoryUsageInfo = _agentsMemoryUsageService.Refresh();

                    _eventBus.EnqueueEvent(new RAMUsageUpdatedEvent(agentsMemoryUsageInfo));

                    break;
                default:
                    break;
            }

            // All work is synchronous, so an already completed task is returned for every message.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only AgentsMetricsUpdatedEvent is listed, matching the single case handled above.
        /// </summary>
        public override Type[] KnownMessageTypes => new[] { typeof(AgentsMetricsUpdatedEvent) };
    }
}
