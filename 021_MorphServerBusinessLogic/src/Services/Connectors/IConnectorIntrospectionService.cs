/*
 * Reads database connector metadata asynchronously (tables, the columns of a table, or one column)
 * and offers synchronous helpers that wrap column and table names and place a column type in a
 * category.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Infrastructure.Retry;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using DbColumn = Morph.CSContracts.Database.DbColumn;

namespace Morph.Server.BusinessLogic.Services.Connectors;

public interface IConnectorIntrospectionService
{
    /// <summary>
    /// The three async lookups all carry RetryCount 2 and RetryInSec 3, while the name and type
    /// helpers carry no attribute.
    /// </summary>
    [RetriableTask(RetryCount = 2, RetryInSec = 3)]
    Task<IEnumerable<DbTable>> GetTables(DbDataConnectorBase connector, CancellationToken cancellationToken);

    [RetriableTask(RetryCount = 2, RetryInSec = 3)]
    Task<IEnumerable<DbColumn>> GetColumns(DbDataConnectorBase connector, string qualifiedTableName, CancellationToken cancellationToken);

    [RetriableTask(RetryCount = 2, RetryInSec = 3)]
    Task<DbColumn> GetColumn(DbDataConnectorBase connector, string qualifiedTableName, string columnName, CancellationToken cancellationToken);

    string WrapColumnName(DbDataConnectorBase connector, string columnName);
    string WrapTableName(DbDataConnectorBase connector, DbTable table);
    FieldDataType GetColumnTypeCategory(DbColumnType columnType);
}
