/*
 * Answers database-trigger configuration queries for one server space: which database connectors
 * can be chosen, and which tables and columns a chosen connector exposes. The factory resolves the
 * space's guarded connector collection and hands it to a new service, together with the shared
 * introspection service. Each table or column call first resolves the connector by name from that
 * collection and then delegates to the introspection service.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.Server.BusinessLogic.Services.Connectors;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Triggers.Executors.DbRowsAddedPoller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.Triggers.TriggerSpecific.DbRowsAddedTrigger;
public class DbTriggerUtilitiesService : IDbTriggerUtilitiesService
{
    public DbTriggerUtilitiesService(DataConnectorCollection dataConnectorCollection,
        IConnectorIntrospectionService connectorIntrospectionService)
    {
        _dataConnectorCollection = dataConnectorCollection;
        _connectorIntrospectionService = connectorIntrospectionService;
    }

    private DataConnectorCollection _dataConnectorCollection;
    private IConnectorIntrospectionService _connectorIntrospectionService;
    /// <summary>
    /// The lookup is synchronous and is wrapped in a ValueTask. The behaviour for an unknown name
    /// or a connector of the wrong type is whatever GetByKey does.
    /// </summary>
    public ValueTask<DbDataConnectorBase> GetConnectorAsync(string connectorName,
        CancellationToken cancellationToken)
    {
        return ValueTask.FromResult(_dataConnectorCollection.GetByKey<DbDataConnectorBase>(connectorName));
    }

    public ValueTask<IEnumerable<DbDataConnectorBase>> GetApplicableConnectorsAsync(CancellationToken cancellationToken)
    {
        // This query is lazy, so both the type filter and the IsRuntimeAvailable check run when
        // the caller enumerates the result, not when this method returns.
        var result = _dataConnectorCollection
            .OfType<DbDataConnectorBase>()
            .Where(_dataConnectorCollection.IsRuntimeAvailable);
        return ValueTask.FromResult(result);
    }

    public async Task<IEnumerable<DbTable>> GetTablesAsync(string connectorName, CancellationToken cancellationToken)
    {
        var connector = await GetConnectorAsync(connectorName, cancellationToken);
        return await _connectorIntrospectionService.GetTables(connector, cancellationToken);
    }

    public async Task<IEnumerable<DbColumn>> GetColumnsAsync(string connectorName, string qualifiedTableName, CancellationToken cancellationToken)
    {
        var connector = await GetConnectorAsync(connectorName, cancellationToken);
        return await _connectorIntrospectionService.GetColumns(connector, qualifiedTableName, cancellationToken);
    }

    public async Task<DbColumn> GetColumnAsync(string connectorName, string qualifiedTableName, string columnName, CancellationToken cancellationToken)
    {
        var connector = await GetConnectorAsync(connectorName, cancellationToken);
        return await _connectorIntrospectionService.GetColumn(connector, qualifiedTableName, columnName, cancellationToken);
    }
}
public class DbTriggerUtilitiesServiceFactory : IDbTriggerUtilitiesServiceFactory
{
    public DbTriggerUtilitiesServiceFactory(ISystemScopedConnectorsService systemScopedConnectorsService,
        IConnectorIntrospectionService connectorIntrospectionService)
    {
        _systemScopedConnectorsService = systemScopedConnectorsService;
        _connectorIntrospectionService = connectorIntrospectionService;
    }

    private ISystemScopedConnectorsService _systemScopedConnectorsService;

    private IConnectorIntrospectionService _connectorIntrospectionService;
    /// <summary>
    /// Each call builds a new service bound to the given space's connector collection.
    /// </summary>
    public IDbTriggerUtilitiesService Create(IServerSpace serverSpace)
    {
        var connectorCollection = _systemScopedConnectorsService
            .GetGuardedConnectorsCollection(serverSpace);
        return new DbTriggerUtilitiesService(connectorCollection, _connectorIntrospectionService);
    }
}
