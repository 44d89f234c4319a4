using Morph.Server.BusinessLogic.Boards.Issues;

namespace Morph.Server.BusinessLogic.Boards.Issues {
    /// <summary>
    /// Bindable model that describes which attachments must be added/updated when creating or modifying issues.
    /// All fields are validated at runtime, but unspecified fields are counted as valid in all scenarios.
    /// </summary>
    public abstract class SetIssueAttachmentRequest {
        protected SetIssueAttachmentRequest() { }

        /// <summary>
        /// Represents file (or folder) reference.
        /// </summary>
        public class SetFileReference : SetIssueAttachmentRequest {
            /// <summary>
            /// Mandatory. Argument must be valid, absolute, and reference an existing file on the server.
            /// </summary>
            public string Path { get; set; }
        }

        /// <summary>
        /// Represents folder reference.
        /// </summary>
        public class SetFolderReference : SetIssueAttachmentRequest {
            /// <summary>
            /// Mandatory. Argument must be valid, absolute, and reference an existing folder on the server.
            /// </summary>
            public string Path { get; set; }
        }

        /// <summary>
        /// Represents existing catalog asset.
        /// </summary>
        public class SetCatalogAssetReference : SetIssueAttachmentRequest {
            /// <summary>
            /// Must specify either a valid and existing catalog asset id, or catalog item path.
            /// If id is specified, a referenced asset is found, and then path is ignored, if present.
            /// If id is not empty, then it must refer an existing asset.
            /// </summary>
            public Guid? Id { get; set; }

            /// <summary>
            /// Used only when listing or adding and throws an error when id is specified.
            /// </summary>
            public string? Path { get; set; }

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

        /// <summary>
        /// Represents a web link. Adding the same web link twice is ignored as long as display name is the same.
        /// Removing requires that <see cref="Url"/> matches, and that <see cref="Text"/> matches.
        /// Note: updating a matching web link (same url) with different text simply updates the URL.
        /// That is, modifying text always means remove + add.
        /// The same holds for updating display name; the logic simply updates the underlying attachment.
        /// </summary>
        public class SetWebLinkReference : SetIssueAttachmentRequest {
            /// <summary>
            /// Optional display name. If unspecifed, it defaults to <see cref="Url"/>.
            /// </summary>
            public string? Text { get; set; }

            /// <summary>
            /// Required.
            /// </summary>
            public string Url { get; set; }
        }

        /// <summary>
        /// Asset (e.g. server task) attachment. It refers to an existing catalog item.
        /// </summary>
        public class SetServerTaskReference : SetIssueAttachmentRequest {
            /// <summary>
            /// Referenced catalog item id.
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
