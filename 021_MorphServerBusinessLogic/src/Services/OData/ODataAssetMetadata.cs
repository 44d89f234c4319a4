/*
 * Describes one dataset for the metadata document: its entity name, catalog path and typed
 * columns.
 */
namespace Morph.Server.BusinessLogic.Services.OData;

public record ODataAssetMetadata(string Name, string CatalogPath, ODataColumnInfo[] Columns);
