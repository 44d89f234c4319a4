/*
 * Answers schema questions about a database connector: its tables and views, the columns of a
 * table, and how to quote names in its SQL dialect. Each call builds a fresh reader or dialect
 * from the connector and keeps no state between calls, which lets a single instance serve all
 * callers. It also maps driver column types onto the broader field types used elsewhere.
 */
using Morph.Server.FSLogic.Models;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.DataDrivers.Database.DataReaders;
using Morph.CSContracts.Database.SqlDialects;
using Morph.Server.FSLogic.Models.Services;
using System.Collections.Generic;
using Morph.CSContracts.Catalog;
using System.Threading.Tasks;
using System.Threading;
using Morph.DataDrivers.Contracts.Connectors;
using Morph.CSContracts.DataConnectors;
using Morph.Server.FSLogic.Interfaces;
namespace Morph.Server.BusinessLogic.Services.Connectors;

public class ConnectorIntrospectionService : IConnectorIntrospectionService
{
    public async Task<IEnumerable<DbTable>> GetTables(
        DbDataConnectorBase connector,
        CancellationToken cancellationToken = default)
    {
        // The reader is chosen by the connector, and its listing is already filtered and ordered,
        // so results pass through unchanged.
        DataReaderBase dataReader = DataReadersFactory.CreateReader(connector);
        return await dataReader.GetFilteredAndOrderedTablesAndViewsAsync(cancellationToken);
    }

    public async Task<IEnumerable<DbColumn>> GetColumns(
        DbDataConnectorBase connector,
        string qualifiedTableName,
        CancellationToken cancellationToken = default)
    {
        DataReaderBase dataReader = DataReadersFactory.CreateReader(connector);
        // The qualified name is split by the connector's own dialect, so the quoting and schema
        // separators of that database apply.
        var dbTable = dataReader.SqlDialect.ParseTableName(qualifiedTableName);
        return await dataReader.GetColumnsAsync(dbTable, cancellationToken);
    }

    public async Task<DbColumn?> GetColumn(
        DbDataConnectorBase connector,
        string qualifiedTableName,
        string columnName,
        CancellationToken cancellationToken = default)
    {
        DataReaderBase dataReader = DataReadersFactory.CreateReader(connector);
        var dbTable = dataReader.SqlDialect.ParseTableName(qualifiedTableName);
        // The return type allows null, which the caller must handle as a possible "no such column"
        // answer.
        return await dataReader.GetColumnByNameAsync(dbTable, columnName, cancellationToken);
    }

    /// <summary>
    /// Builds a new dialect on every call. Quoting follows the connector's database, not a common
    /// rule.
    /// </summary>
    public string   WrapColumnName(DbDataConnectorBase connector, string columnName) =>
        SqlDialectsFactory.CreateSqlDialect(connector).WrapName(columnName);

    public string WrapTableName(DbDataConnectorBase connector, DbTable table) =>
        SqlDialectsFactory.CreateSqlDialect(connector).WrapDbTableName(table);

    /// <summary>
    /// UUID columns are treated as text, and any type without an arm here becomes Unknown.
    /// </summary>
    public FieldDataType GetColumnTypeCategory(DbColumnType columnType) =>
        columnType switch
        {
            DbColumnType.Boolean => FieldDataType.Boolean,
            DbColumnType.Number => FieldDataType.Number,
            DbColumnType.Date or DbColumnType.DateTime or DbColumnType.DateTimeForceTimeMode => FieldDataType.Date,
            DbColumnType.Text => FieldDataType.Text,
            DbColumnType.UUID => FieldDataType.Text,
            _ => FieldDataType.Unknown
        };
}
