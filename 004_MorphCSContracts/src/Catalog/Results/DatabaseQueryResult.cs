using System.ComponentModel;

namespace Morph.CSContracts.Catalog.Results;

/// <summary>
/// A database query result. 
/// </summary>
[Description("The result is a database table or query.")]
public class DatabaseQueryResult : CatalogResultBase
{
    /// <summary>
    /// Every instance gets its own query object up front, so Query is not null until a caller
    /// assigns null.
    /// </summary>
    private CSContracts.Queries.Query _query = new CSContracts.Queries.Query(true);

    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseQueryResult"/> class.
    /// </summary>
    public DatabaseQueryResult()
    { }

    /// <summary>
    /// Gets or sets the query.
    /// </summary>
    /// <returns>The query.</returns>
    public CSContracts.Queries.Query Query
    {
        get { return _query; }
        set { _query = value; }
    }

}
