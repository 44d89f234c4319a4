/*
 * Holds the parameters for reading rows from one table: the table name, the selected columns, an
 * encoded query (empty by default), a row offset, a page size that defaults to 1000 and an
 * optional remaining row count.
 */
using System.Collections.Generic;

namespace Morph.DataDrivers.ServiceNow;

public sealed class ServiceNowImportFilter
{
    public string TableName
    {
        get;
        set;
    }

    public IReadOnlyCollection<string> Columns
    {
        get;
        set;
    }

    public string EncodedQuery
    {
        get;
        set;
    } = string.Empty;

    public int Offset
    {
        get;
        set;
    }

    public int PageSize
    {
        get;
        set;
    } = 1000;

    public int? RemainingRows
    {
        get;
        set;
    }
}
