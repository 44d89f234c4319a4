using System;
using System.Collections.Generic;
using Morph.Server.BusinessLogic.Catalog;

namespace Morph.Server.BusinessLogic.Boards.SpeedDial;

/// <summary>
/// Represents a <see cref="Catalog.CatalogItem"/> based <see cref="SpeedDialSectionItem"/>.
/// </summary>
public class SpeedDialCatalogItem : BoardSectionItem, ICanBeIncomplete
{
    /// <summary>
    /// The catalog item id.
    /// </summary>
    public Guid? CatalogItemId { get; set; } = Guid.Empty;

    /// <summary>
    /// The text label to display on the item. If null, the label is taken from the catalog item's
    /// Name property.
    /// </summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// The display name of the catalog item.
    /// </summary>
    public string? DisplayName { get; set; }

    /// <summary>
    /// A Font Awesome icon string (e.g., "fas fa-user").
    /// </summary>
    public string? Icon { get; set; }

    /// <summary>
    /// True if the specific catalog item no longer exists on the server.
    /// </summary>
    public bool IsMissing { get; set; }

    /// <summary>
    /// True to collect parameters from user and execute one-off invocation with user-supplied values.
    /// False to execute the catalog item directly with the configured parameters.
    /// </summary>
    public bool UseNonDefaultParameters { get; set; }

    /// <summary>
    /// Whether the workbench should prompt for parameters when the button is clicked.
    /// </summary>
    public bool PromptForParameters { get; set; }

    /// <summary>
    /// The type of catalog item this button represents.
    /// </summary>
    public CatalogEntityType CatalogItemResultTypeCode { get; set; }

    /// <summary>
    /// A list of parameters to launch the catalog item with. If <c>null</c>, the catalog item does
    /// not have any parameters.
    /// </summary>
    public List<SpeedDialCatalogParameter> Parameters { get; set; } = new List<SpeedDialCatalogParameter>();

    /// <summary>
    /// The default is Guid.Empty, not null, so a new item is incomplete until an id is assigned.
    /// Both null and empty count as incomplete.
    /// </summary>
    public bool IsIncomplete => !CatalogItemId.HasValue || CatalogItemId == Guid.Empty;
}
