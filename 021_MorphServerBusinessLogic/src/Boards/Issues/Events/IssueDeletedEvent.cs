using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Boards.Issues.Events {
    /// <summary>
    /// Represents an issue deleted event.
    /// </summary>
    public class IssueDeletedEvent : UserActionsSpaceRelatedEvent {

        /// <summary>
        /// Constructs a new issue deleted event.
        /// </summary>
        public IssueDeletedEvent(Guid issueId, InitiatorContext initiatorContext, IServerSpace space)
            : base("issue.deleted", initiatorContext, space) {
            // Only the id survives deletion; no slug is available to build the source.
            this.IssueId = issueId;
        }

        public Guid IssueId { get; }

        /// <summary>The space of the issue (the notification hubs read its name).</summary>
        public IServerSpace Space => this.space;

        public override EventSourceType EventSource {
            get {
                // The source is always an issue with no slug, so consumers cannot key
                // deleted-issue events by slug.
                return EventSourceType.NewIssue(FSharpOption<string>.None);
            }
        }
    }
}
