using System;
using System.Collections.Generic;
using Morph.Server.BusinessLogic.Catalog;

namespace Morph.Server.BusinessLogic.Boards.Table;

public class TableSection : BoardSection, ICanBeIncomplete
{
    /// <summary>
    /// Controls from where we are reading this section's data from (Dset file or Catalog Item).
    /// </summary>
    public TableSectionSource Source { get; set; }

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
    /// Collection of CatalogItemCommands (<see cref="CatalogItemCommandEntity"/>) to optionally execute on the server.
    /// </summary>
    public List<CatalogItemCommandEntity>? CatalogItemCommands { get; set; } = null;

    /// <summary>
    /// Same rule as ChartsSection, but with no requirement on chart names. A DSET file source
    /// that has a path counts as complete, and a CatalogItem source needs a non-empty id.
    /// </summary>
    public bool IsIncomplete =>
        (Source == TableSectionSource.ServerFile && string.IsNullOrEmpty(DsetFilePath))
        ||
        (Source == TableSectionSource.CatalogItem && (CatalogItemId == Guid.Empty || CatalogItemId == null));
}
