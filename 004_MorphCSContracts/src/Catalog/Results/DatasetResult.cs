using System;
using System.ComponentModel;

namespace Morph.CSContracts.Catalog.Results;

/// <summary>
/// A dataset on Hub.
/// </summary>
[Description("The result is a .dset file stored on Hub.")]
public class DatasetResult : CatalogResultBase
{
    /// <summary>
    /// Starts empty rather than null; an empty path means no stored dataset file has been chosen
    /// yet.
    /// </summary>
    private string _filePath = String.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="DatasetResult"/> class.
    /// </summary>
    public DatasetResult()
    { }

    /// <summary>
    /// Gets or sets the file path.
    /// </summary>
    /// <returns>The file path.</returns>
    public string FilePath
    {
        get { return _filePath; }
        set { _filePath = value; }
    }

}
