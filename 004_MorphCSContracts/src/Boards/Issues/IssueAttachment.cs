/*
 * Models what can be attached to an issue as nested subclasses of one abstract base. Each subclass
 * carries only its own reference data: a path, a link, or an id with parameter settings.
 */
using Morph.CSContracts.Catalog;

namespace Morph.CSContracts.Boards.Issues;

public abstract class IssueAttachment {
    public string? DisplayName { get; set; }

    /// <summary>
    /// Points at a catalog asset by Id and Path. ParameterValues holds name and value pairs,
    /// alongside flags for non-default parameters and prompting.
    /// </summary>
    public class CatalogAssetReference : IssueAttachment {
        public Guid? Id { get; set; }
        public bool UseNonDefaultParameters { get; set; }
        public bool PromptForParameters { get; set; }
        public List<IssueAttachmentParameterValue> ParameterValues { get; set; } = [];
        public string Path { get; set; } = string.Empty;
        public CatalogResultType? ResultType { get; set; }
    }

    public class FileReference : IssueAttachment {
        public string Path { get; set; } = string.Empty;
    }

    public class FolderReference : IssueAttachment {
        public string Path { get; set; } = string.Empty;
    }

    /// <summary>
    /// Unlike the catalog reference, Id here is not nullable, and there is no path or result type.
    /// </summary>
    public class ServerTaskReference : IssueAttachment {
        public Guid Id { get; set; }
        public bool UseNonDefaultParameters { get; set; }
        public bool PromptForParameters { get; set; }
        public List<IssueAttachmentParameterValue> ParameterValues { get; set; } = [];
    }

    public class WebLinkReference : IssueAttachment {
        public string? Url { get; set; }
    }
}

/// <summary>
/// Name and Value are both plain nullable strings with no type information.
/// </summary>
public class IssueAttachmentParameterValue {
    public string? Name { get; set; }
    public string? Value { get; set; }
}
