/*
 * Reports a change to a metric entity as an event named issue.updated, and uses the metric's id as
 * a metric-asset event source.
 */
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Boards.Issues.Events {
    /// <summary>
    /// Represents a metric update event.
    /// </summary>
    public class MetricUpdatedEvent : UserActionsSpaceRelatedEvent {

        /// <summary>
        /// Constructs a new metric updated event.
        /// </summary>
        public MetricUpdatedEvent(Guid metricEntityId, string sharedMemoryKey, InitiatorContext initiatorContext, IServerSpace space)
            : base("issue.updated", initiatorContext, space) {
            this.MetricEntityId = metricEntityId;
            // Only stored; EventSource does not use it.
            this.SharedMemoryKey = sharedMemoryKey;
        }

        public Guid MetricEntityId { get; }
        public string SharedMemoryKey { get; }

        /// <summary>
        /// Rebuilt from MetricEntityId on each read.
        /// </summary>
        public override EventSourceType EventSource {
            get {
                return EventSourceType.NewMetricAsset(MetricEntityId);
            }
        }
    }
}
