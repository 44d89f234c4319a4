using System;

namespace Morph.Server.BusinessLogic.Boards.Tableau;

/// <summary>
/// Represents an embedded Tableau report.
/// </summary>
public class TableauSection : BoardSection, ICanBeIncomplete, IHasConfigurationError
{
    /// <summary>
    /// The Catalog Item Id of the Tableau report to load.
    /// </summary>
    public Guid? CatalogItemId { get; set; }

    /// <summary>
    /// The state of the toolbar - whether to show, hide, or force hide entirely (default).
    /// </summary>
    public TableauSectionToolbar Toolbar { get; set; }

    /// <summary>
    /// The fully evaluated report URL.
    /// </summary>
    public string? EvaluatedUrl { get; set; }

    /// <summary>
    /// A set of filters to be applied to the Tableau widget at runtime.
    /// String tuple consists of the filter name and value.
    ///
    /// This should only be present if SpaceProperties had filters on them.
    /// </summary>
    public (string Name, string Value)[]? Filters { get; set; }

    /// <summary>
    /// The Catalog Item path to the Tableau Asset (may not exist).
    /// </summary>
    public string? AssetPath { get; set; }

    /// <summary>
    /// The section is incomplete until the user specifies the Catalog Item.
    /// </summary>
    public bool IsIncomplete => CatalogItemId == null || CatalogItemId == Guid.Empty;

    /// <summary>
    /// Error message indicating a configuration issue (e.g., TableauCS not installed).
    /// </summary>
    public string? ConfigurationError { get; set; }
}
