namespace Morph.Server.BusinessLogic.Boards.Issues {
    
    /// <summary>
    /// Represents a custom property attachment to an issue. Similar to textual metadata.
    /// </summary>
    public abstract class IssueCustomPropertyEntity {

        /// <summary>
        /// Property key.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Protected so only nested kinds such as Text can be instantiated.
        /// </summary>
        protected IssueCustomPropertyEntity() { }

        /// <summary>
        /// Text value.
        /// </summary>
        public class Text : IssueCustomPropertyEntity {
            /// <summary>
            /// Property value.
            /// </summary>
            public string Value { get; set; }
        }
    }
}
