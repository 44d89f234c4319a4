/*
 * Carries an update to a catalog state entity as an issue-item updated event, and reports the
 * state's id as a metric-asset event source.
 */
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Boards.Issues.Events {
    /// <summary>
    /// Represents a state update event.
    /// </summary>
    public class CatalogStateUpdatedEvent : UserActionsSpaceRelatedEvent {

        /// <summary>
        /// Constructs a new issue created event.
        /// </summary>
        public CatalogStateUpdatedEvent(Guid stateEntityId, string sharedMemoryKey, InitiatorContext initiatorContext, IServerSpace space)
            : base(EventName.Issue.Item.updated, initiatorContext, space) {
            this.StateEntityId = stateEntityId;
            // The shared memory key is only stored; EventSource is built from the entity id alone,
            // anew on every read.
            this.SharedMemoryKey = sharedMemoryKey;
        }

        public Guid StateEntityId { get; }
        public string SharedMemoryKey { get; }

        public override EventSourceType EventSource {
            get {
                return EventSourceType.NewMetricAsset(StateEntityId);
            }
        }
    }
}
