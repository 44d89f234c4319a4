/*
 * Catalog result pointing to a folder: its path, the kind of source it comes from, and the
 * connector name, mirroring the file result.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Catalog.Results;

/// <summary>
///     Represents a folder result of an Catalog query.
/// </summary>
[Description("The result is a folder on the Hub or location specified by the Data Connector.")]
public class FolderResult : CatalogResultBase
{
    /// <summary>
    /// Holds its type's default value until it is set, and the path and connector name start empty
    /// rather than null.
    /// </summary>
    private StaticFolderResultSource _source;
    private string _folderPath = string.Empty;
    private string _connectorName = string.Empty;

    public FolderResult()
    {
    }

    public string FolderPath
    {
        get => _folderPath;
        set => _folderPath = value;
    }

    public StaticFolderResultSource Source
    {
        get => _source;
        set => _source = value;
    }

    public string ConnectorName
    {
        get => _connectorName;
        set => _connectorName = value;
    }
}
