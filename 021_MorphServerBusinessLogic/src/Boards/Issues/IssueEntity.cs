using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Boards.Issues {
    
    /// <summary>
    /// Represent a single issue, which belongs to a space.
    ///
    /// Inspired by https://github.com/netlify/netlify-issue-cli/blob/main/src/utils/issue.js.
    ///
    /// Github idea is:
    ///  - id: globally unique, immutable.
    ///  - slug: space-unique-unique.
    /// </summary>
    public class IssueEntity {
        /// <summary>
        /// Globally unique issue id. Immutable.
        /// Set by the server automatically, ignored from user input.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Space-unique issue slug. Mutable. Allowed character set is (A-Za-z0-9_~).
        /// The slug is an arbitrary word (not just a number) on purpose,
        /// to enable guessing before searching for an issue.
        /// </summary>
        public string? Slug { get; set; }

        /// <summary>
        /// Mutable, optional.
        /// </summary>
        public string? Title { get; set; }

        /// <summary>
        /// Mutable, optional.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Value must be set by the client, and cannot be empty.
        /// </summary>
        public IssueTypeEntity? IssueType { get; set; }

        /// <summary>
        /// Value must be set by the client, and cannot be empty.
        /// </summary>
        public IssueStateEntity? State { get; set; }

        /// <summary>
        /// Must be set by the client at all times. Respects the contract.
        /// </summary>
        public IssueAssignee AssignedTo { get; set; } = IssueAssignee.None;

        /// <summary>
        /// Server automation internal states. Allowed values depend on the then current system state.
        /// </summary>
        public IssueSystemState SystemState { get; set; }

        /// <summary>
        /// Attachments respect the contract that, if non-null, then it must include all attachments (add/remove).
        /// </summary>
        public List<IssueAttachmentEntity> Attachments { get; set; } = new();

        /// <summary>
        /// Attachments respect the contract that, if non-null, then it must include all properties (add/remove).
        /// </summary>
        public List<IssueCustomPropertyEntity> CustomProperties { get; set; } = new();

        /// <summary>
        /// Id of the board that contains this issue.
        /// </summary>
        public Guid BoardId { get; set; }

        /// <summary>
        /// Optional.
        /// </summary>
        public DateTime? DueDateLocal { get; set; }

        /// <summary>
        /// Creation timestamp, read-only.
        /// </summary>
        public DateTime? CreatedUTC { get; set; }

        /// <summary>
        /// Updated timestamp, read-only.
        /// This value lags behind the logical clock.
        /// </summary>
        public DateTime? UpdatedUTC { get; set; }

        /// <summary>
        /// Space unique value that represents the logic clock for this issue.
        /// There are two background ticks: one for this value, and another one for the space "server automation" logic clock.
        /// The value lags behind any time in the past when issue was updated, meaning that
        /// even if issue was updated, and is the latest update, the two dates could be equal.
        ///
        /// When issue is updated afterwards, this value is incremented, and the previously latest update lags behind by one (value).
        /// </summary>
        public long LogicalClock { get; set; }

        /// <summary>
        /// A string that can be used for searching.
        /// </summary>
        public string? SearchLookup { get; set; }

        /// <summary>
        /// Optionally set by updating client.
        /// This value is used in entity locking and concurrency related updates.
        /// This value is immutable, because it is set by the server, and should be treated this way by the client.
        /// Note that the etag will also be available in the headers.
        /// </summary>
        public string? ETag { get; set; }

        /// <summary>
        /// Optionally set by updating client.
        /// Max 100 chars, lowercase letters, numbers, dashes.
        /// </summary>
        public string? IdempotencyKey { get; set; }
    }
}
