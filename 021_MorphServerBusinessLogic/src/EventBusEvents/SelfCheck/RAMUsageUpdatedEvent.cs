/*
 * System event carrying aggregated memory usage, which the self-check hub publishes after agents
 * report metrics.
 */
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.EventBusEvents.SelfCheck
{
    public class RAMUsageUpdatedEvent: SystemEventBase
    {
        public AggregatedMemoryUsageInfo MemoryUsageInfo { get; }

        public RAMUsageUpdatedEvent(AggregatedMemoryUsageInfo memoryUsageInfo)
        {
            MemoryUsageInfo = memoryUsageInfo;
        }
    }
}
