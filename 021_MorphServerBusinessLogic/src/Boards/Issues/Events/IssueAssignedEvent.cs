/*
 * Reports an assignment change as an event named issue.updated, keeping the issue and its previous
 * assignee and using the issue slug as the event source.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Boards.Issues.Events {
    /// <summary>
    /// Represents an issue updated event.
    /// </summary>
    public class IssueAssignedEvent : UserActionsSpaceRelatedEvent {

        /// <summary>
        /// Constructs a new issue created event.
        /// </summary>
        public IssueAssignedEvent(IssueEntity issue, IssueAssignee previousAssignee, InitiatorContext initiatorContext, IServerSpace space)
            : base("issue.updated", initiatorContext, space) {
            // Both values are stored as passed, with no null check.
            this.Issue = issue;
            this.PreviousAssignee = previousAssignee;
        }

        public IssueEntity Issue { get; }
        public IssueAssignee PreviousAssignee { get; }

        public override EventSourceType EventSource {
            get {
                // The slug is read from Issue on each access, so a null Issue fails here rather
                // than in the constructor.
                return EventSourceType.NewIssue(Issue.Slug.SomeIfNotNullOrEmptyString());
            }
        }
    }
}
