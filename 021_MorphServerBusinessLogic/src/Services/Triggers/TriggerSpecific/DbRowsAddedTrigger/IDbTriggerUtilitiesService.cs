/*
 * Provides database helpers for the rows-added trigger. They fetch a database connector by name or
 * list the applicable connectors, then read a connector's tables, a table's columns, or a single
 * column. Each lookup starts from a connector name, and tables are addressed by qualified name.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.Triggers.TriggerSpecific.DbRowsAddedTrigger;

public interface IDbTriggerUtilitiesService
{
    ValueTask<DbDataConnectorBase> GetConnectorAsync(string connectorName,
        CancellationToken cancellationToken);
    ValueTask<IEnumerable<DbDataConnectorBase>> GetApplicableConnectorsAsync(
        CancellationToken cancellationToken);
    Task<IEnumerable<DbTable>> GetTablesAsync(string connectorName, CancellationToken cancellationToken);
    Task<IEnumerable<DbColumn>> GetColumnsAsync(string connectorName, string qualifiedTableName, CancellationToken cancellationToken);
    /// <summary>
    /// This is the narrowest lookup: the connector name, qualified table name and column name
    /// together select one DbColumn.
    /// </summary>
    Task<DbColumn> GetColumnAsync(string connectorName, string qualifiedTableName, string columnName, CancellationToken cancellationToken);
}
