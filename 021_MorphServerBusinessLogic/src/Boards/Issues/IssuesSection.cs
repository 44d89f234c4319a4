    using Morph.Server.BusinessLogic.Services;

namespace Morph.Server.BusinessLogic.Boards.Issues {
    
    /// <summary>
    /// Represents the Issues section configuration for a board.
    /// </summary>
    public class IssuesSection : BoardSection {

        /// <summary>
        /// Issues in this section.
        /// </summary>
        public ListIssueResult Issues { get; set; } = new();

        /// <summary>
        /// Can be null when:
        ///    - Section is filtered to a specific state type
        ///    - Issues table is not rendered
        /// </summary>
        public int? SnoozedCount { get; set; }
    }
}
