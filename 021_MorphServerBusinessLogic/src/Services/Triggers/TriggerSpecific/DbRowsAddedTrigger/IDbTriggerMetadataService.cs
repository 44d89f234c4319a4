/*
 * Contract for listing tables, views and columns through a database connector. Tables are given as
 * qualified name strings, and a single column is looked up by name.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;

namespace Morph.Server.BusinessLogic.Services.Triggers.TriggerSpecific.DbRowsAddedTrigger;

public interface IDbTriggerMetadataService
{
    Task<IEnumerable<DbTable>> GetTables(DbDataConnectorBase connector, CancellationToken cancellationToken);
    Task<IEnumerable<DbColumn>> GetColumns(DbDataConnectorBase connector, string qualifiedTableName, CancellationToken cancellationToken);
    Task<DbColumn> GetColumn(DbDataConnectorBase connector, string qualifiedTableName, string columnName, CancellationToken cancellationToken);
}
