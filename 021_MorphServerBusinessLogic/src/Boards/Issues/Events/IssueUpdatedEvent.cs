using Morph.FSContracts;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Boards.Issues.Events {
    /// <summary>
    /// Represents an issue updated event.
    /// </summary>
    public class IssueUpdatedEvent : UserActionsSpaceRelatedEvent {

        /// <summary>
        /// Constructs a new issue updated event.
        /// </summary>
        public IssueUpdatedEvent(IssueEntity issue, InitiatorContext initiatorContext, IServerSpace space)
            : base("issue.updated", initiatorContext, space) {
            // The issue is held by reference as passed in.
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
