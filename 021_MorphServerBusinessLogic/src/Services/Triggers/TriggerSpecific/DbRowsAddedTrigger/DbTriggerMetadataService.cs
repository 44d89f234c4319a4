/*
 * Reads table, view and column metadata from a database connector for the rows-added trigger. Each
 * call creates a new data reader from the connector. The column lookups first parse the qualified
 * table name with that reader's SQL dialect, so the name is interpreted by the connector's own
 * dialect.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database.DataReaders;

namespace Morph.Server.BusinessLogic.Services.Triggers.TriggerSpecific.DbRowsAddedTrigger;

public class DbTriggerMetadataService : IDbTriggerMetadataService
{
    public async Task<IEnumerable<DbTable>> GetTables(DbDataConnectorBase connector, CancellationToken cancellationToken)
    {
        var dataReader = DataReadersFactory.CreateReader(connector);

        // The filtering and ordering of tables and views are done by the reader, not here.
        return await dataReader.GetFilteredAndOrderedTablesAndViewsAsync(cancellationToken);
    }

    public async Task<IEnumerable<DbColumn>> GetColumns(
        DbDataConnectorBase connector,
        string qualifiedTableName,
        CancellationToken cancellationToken)
    {
        var dataReader = DataReadersFactory.CreateReader(connector);

        var dbTable = dataReader.SqlDialect.ParseTableName(qualifiedTableName);
        return await dataReader.GetColumnsAsync(dbTable, cancellationToken);
    }

    public async Task<DbColumn> GetColumn(
        DbDataConnectorBase connector,
        string qualifiedTableName,
        string columnName,
        CancellationToken cancellationToken)
    {
        var dataReader = DataReadersFactory.CreateReader(connector);

        var dbTable = dataReader.SqlDialect.ParseTableName(qualifiedTableName);
        return await dataReader.GetColumnByNameAsync(dbTable, columnName, cancellationToken);
    }
}
