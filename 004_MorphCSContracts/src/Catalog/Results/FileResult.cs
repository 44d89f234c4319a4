/*
 * Catalog result pointing to a single file: its path, the kind of source it comes from, and the
 * connector name.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Catalog.Results;

/// <summary>
///     Represents a file result
/// </summary>
[Description("The result is a file on the Hub or location specified by the Data Connector.")]
public class FileResult : CatalogResultBase
{
    /// <summary>
    /// Holds its type's default value until it is set, and the path and connector name start empty.
    /// </summary>
    private StaticFileResultSource _source;
    private string _filePath = string.Empty;
    private string _connectorName = string.Empty;

    public FileResult()
    {
    }

    public string FilePath
    {
        get => _filePath;
        set => _filePath = value;
    }

    public StaticFileResultSource Source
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
