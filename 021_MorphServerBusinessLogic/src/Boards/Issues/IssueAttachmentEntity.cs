using Morph.Server.BusinessLogic.Catalog;

namespace Morph.Server.BusinessLogic.Boards.Issues {
    
    /// <summary>
    /// Represents an attachment to an issue.
    /// Attachment can be:
    ///    - file reference
    ///    - asset reference
    /// </summary>
    public abstract class IssueAttachmentEntity {

        /// <summary>
        /// Display name for this attachment. It can be overriden by a user,
        /// but in that case the custom one is used,
        /// instead of the "template" one as stored in the catalog.
        /// It appears as the name (title) of the attachment when the user views an issue.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Protected so the nested reference kinds are the only concrete attachments.
        /// </summary>
        protected IssueAttachmentEntity() { }

        /// <summary>
        /// File path reference.
        /// Path should be reachable by an agent, but this depends on the agent and puplisher type,
        /// e.g. public publisher with delegated agent could be on a different machine than the server or an engine agent.
        /// </summary>
        public class FileReference : IssueAttachmentEntity {
            /// <summary>
            /// Reference path.
            /// </summary>
            public string Path { get; set; }
        }

        /// <summary>
        /// Folder reference.
        /// Path should be reachable by an agent, but this depends on the agent and puplisher type,
        /// e.g. public publisher with delegated agent could be on a different machine than the server or an engine agent.
        /// </summary>
        public class FolderReference : IssueAttachmentEntity {

            /// <summary>
            /// Reference path.
            /// </summary>
            public string Path { get; set; }
        }

        /// <summary>
        /// Asset (e.g. metric) attachment. It refers to an existing catalog item.
        /// </summary>
        public class CatalogAssetReference : IssueAttachmentEntity {
            /// <summary>
            /// Referenced catalog item id. This is the *stable* id, and is always used,
            /// regardless of whether refresh is used or not.
            /// </summary>
            public Guid Id { get; set; }

            /// <summary>
            /// Allows overriding default values for parameters.
            /// </summary>
            public bool UseNonDefaultParameters { get; set; }

            /// <summary>
            /// Instructs to prompt the user for parameters.
            /// </summary>
            public bool PromptForParameters { get; set; }

            /// <summary>
            /// Parameter values, if used.
            /// </summary>
            public List<IssueAttachmentParameterValue> ParameterValues { get; set; }

            /// <summary>
            /// This value is conditionally defined.
            /// Reference path is a reference to a file or folder when the referenced asset is a Table.
            /// Reference path is a *folder* in all other cases. This path is non-empty, and does not end with a directory separator.
            /// </summary>
            public string? Path { get; set; }

            /// <summary>
            /// Metric, state, etc.
            /// </summary>
            public CatalogEntityType? ResultType { get; set; }
        }

        /// <summary>
        /// Web link (e.g. https://www.openai.com/search?q=something)
        /// </summary>
        public class WebLinkReference : IssueAttachmentEntity {
            /// <summary>
            /// Text is optional and can be empty string.
            /// </summary>
            public string Text { get; set; }

            /// <summary>
            /// Url is required (must be non-empty). The minimum scheme should be 'http' or 'https'.
            /// </summary>
            public string Url { get; set; }
        }

        /// <summary>
        /// Server task attachment. It refers to an existing server automation asset.
        /// </summary>
        public class ServerTaskReference : IssueAttachmentEntity {
            /// <summary>
            /// Referenced server automation asset item id.
            /// </summary>
            public Guid Id { get; set; }

            /// <summary>
            /// Allows overriding default values for parameters.
            /// </summary>
            public bool UseNonDefaultParameters { get; set; }

            /// <summary>
            /// Instructs to prompt the user for parameters.
            /// </summary>
            public bool PromptForParameters { get; set; }

            /// <summary>
            /// Parameter values, if used.
            /// </summary>
            public List<IssueAttachmentParameterValue> ParameterValues { get; set; }
        }
    }
}
