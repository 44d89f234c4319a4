using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.BusinessLogic.Boards.Table;

public class ChartsSection : BoardSection, ICanBeIncomplete
{
    /// <summary>
    /// The dataset chart names to load.
    /// </summary>
    public HashSet<string> ChartNames { get; set; } = new HashSet<string>();

    /// <summary>
    /// Controls from where we are reading this section's data from (Dset file or Catalog Item).
    /// </summary>
    public ChartsSectionSource Source { get; set; }

    /// <summary>
    /// Path to the Dset file on the server.
    /// </summary>
    public string? DsetFilePath { get; set; } = null;

    /// <summary>
    /// The <see cref="Catalog.CatalogEntityType.DataCatalogItem"/>Id of a Dset for which we load
    /// results from to display the table.
    /// </summary>
    public Guid? CatalogItemId { get; set; } = null;

    /// <summary>
    /// The section is incomplete when there are no chart names, when ChartNames is null, when the
    /// source is a DSET file with no path, or when the source is CatalogItem with no id. For
    /// example, CatalogItem with Guid.Empty counts as incomplete.
    /// </summary>
    public bool IsIncomplete =>
        (!ChartNames?.Any() ?? true) ||
        (Source == ChartsSectionSource.ServerFile && string.IsNullOrEmpty(DsetFilePath))
        ||
        (Source == ChartsSectionSource.CatalogItem && (CatalogItemId == Guid.Empty || CatalogItemId == null));
}
