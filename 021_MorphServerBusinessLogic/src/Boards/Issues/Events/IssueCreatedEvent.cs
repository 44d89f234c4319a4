using Morph.FSContracts;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Boards.Issues.Events {
    /// <summary>
    /// Created an issue.
    /// </summary>
    public class IssueCreatedEvent : UserActionsSpaceRelatedEvent {

        /// <summary>
        /// Constructs a new issue created event.
        /// </summary>
        public IssueCreatedEvent(IssueEntity issue, InitiatorContext initiatorContext, IServerSpace space)
            : base(EventName.Issue.Item.created, initiatorContext, space) {
            // The issue is held by reference; later changes to it show through the event.
            this.Issue = issue;
        }

        public IssueEntity Issue { get; }

        /// <summary>The space of the issue (the notification hubs read its name).</summary>
        public IServerSpace Space => this.space;

        public override EventSourceType EventSource {
            get {
                // A null or empty slug yields a source with no slug.
                return EventSourceType.NewIssue(Issue.Slug.SomeIfNotNullOrEmptyString());
            }
        }
    }
}
