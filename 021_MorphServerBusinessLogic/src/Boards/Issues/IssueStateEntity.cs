namespace Morph.Server.BusinessLogic.Boards.Issues {
    
    /// <summary>
    /// Represents some issue state that is relevant to the user.
    /// This state is used mostly for setting up filtering, and for displaying descriptive state of an issue.
    /// This state is unrelated to internal state of the issue as used by the server automation background process,
    /// see <see cref="IssueSystemState"/>.
    /// </summary>
    public class IssueStateEntity {

        /// <summary>
        /// Reserved ids that user-defined states must not reuse.
        /// </summary>
        public static class Reserved {
            /// <summary>
            /// This state represents that an issue is currently outside of the 'stateinfo scope'.
            /// </summary>
            public const string NoActionTakenStateId = "NOA";
        }

        /// <summary>
        /// Unique identifier (immutable) for this space. Never null or empty, and at most 48 chars.
        /// Allowed chars are A-Za-z0-9 and dash, and it must not end with a dash.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Display label. Examples are 'In Progress', 'Escalated', 'Under review'. At most 100 chars.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Badge icon name, based on https://icons.getbootstrap.com/.
        /// </summary>
        public string? Icon { get; set; }

        /// <summary>
        /// Parameterless constructor kept public for model binding.
        /// </summary>
        public IssueStateEntity() {
            // required for binding
        }
    }
}
