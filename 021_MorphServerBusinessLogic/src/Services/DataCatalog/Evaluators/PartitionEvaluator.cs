using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators;

/// <summary>
/// Works out the partition a connector-backed file or folder lives in. A non-empty result names a
/// partition, an empty string means the root partition, and null means the connector has no
/// partitions.
/// </summary>
public class PartitionEvaluator : IPartitionEvaluator
{
    private readonly ISpaceSharedConnectorsService _sharedConnectorsService;
    private readonly IFileManagerEngineFactory _fileBrowserEngineFactory;
    /// <summary>
    /// One pool for the life of this evaluator, shared by every engine it builds, so file sessions
    /// can be reused across calls.
    /// </summary>
    private readonly InMemorySessionPool _fileSessionPool = new();
    
    public PartitionEvaluator(ISpaceSharedConnectorsService sharedConnectorsService, 
        IFileManagerEngineFactory fileBrowserEngineFactory)
    {
        _sharedConnectorsService = sharedConnectorsService;
        _fileBrowserEngineFactory = fileBrowserEngineFactory;
    }

    private Task<FileManagerEngine> BuildFileManagerEngine(IServerSpace space, CancellationToken token)
    {
        return _fileBrowserEngineFactory.BuildEngineAsync(
            connectorProvider: new FileManagerEngine.ConnectorProvider(() =>
            {
                //This should always succeed, it is just a cached thing
                var collectionResult = _sharedConnectorsService.GetDataConnectorsCollection(space);
                // An error from the connector collection is rethrown as its own exception value
                // rather than wrapped.
                if (collectionResult.IsError) throw collectionResult.ErrorValue;
                return collectionResult.ResultValue;
            }),
            serverLinkProvider: new FileManagerEngine.ServerLinkProvider(() => null), //Morph links not supported
            //We need connections for file transfers and we don't differentiate target connections, so all can share
            fileSessionPool: _fileSessionPool,
            locationRepository: null, //No morph connections
            serverConnectionProvider: null, //No morph connections
            licenseFilter: null, //This is not relevant
            cancellationToken: token);
    }

    /// <summary>
    /// Order of precedence: explicit partition name, then the connector's default partition, then
    /// the partitions found by opening the location.
    /// </summary>
    public async Task<string> GetPartitionNameAsync(IServerSpace space, string connectorName, string partitionName, string expectedConnectorType, CancellationToken token)
    {
        if (!String.IsNullOrWhiteSpace(partitionName)) //When set in config, it takes precedence
            return partitionName;
        if (String.IsNullOrWhiteSpace(connectorName)) //When no connector, there is nothing to do
            return null;
        var connectorsResult = _sharedConnectorsService.GetDataConnectorsCollection(space);
        if (connectorsResult.IsError) throw connectorsResult.ErrorValue;
        DataConnectorBase connector = connectorsResult.ResultValue.FindByKey(connectorName);
        if (connector == null)
            throw new Exception($"Connector {connectorName} not found");
        // Matched against the connector's runtime class name, ignoring case; a null expected type
        // skips the check.
        if (expectedConnectorType != null && !string.Equals(expectedConnectorType, connector.GetType().Name, StringComparison.OrdinalIgnoreCase))
            throw new Exception($"Connector '{connectorName}' does not match expected type '{expectedConnectorType}'");
        LocationType? locationType = LocationTypeResolver.GetMatchingLocationTypeFor(connector);
        if (locationType is null)
            throw new Exception($"Connector '{connectorName}' does not support file retrieval");
        //Connector is something we recognize and supports file retrieval...time to find any actual partition 
        if (connector is IHasDefaultPartition hdp && !String.IsNullOrWhiteSpace(hdp.DefaultPartition))
            return hdp.DefaultPartition;
        using FileManagerEngine engine = await BuildFileManagerEngine(space, token);
        // Opening the location is needed only when no name or default partition is set, so the
        // cheaper checks come first.
        ILocation location = await engine.OpenLocation(locationType.Value, connector, token);
        if (location.HasPartitions) //Hey, there are partitions, but no default one...we allow only if the root partition is ambiguous in that case
        {
            var partitions = await location.GetPartitions(token);
            // A partition with a blank name means the connector can serve the root location, and
            // the empty string tells callers to use it.
            if (partitions.Any(p => String.IsNullOrWhiteSpace(p.Name))) //This signalizes that connector supports root location
                return String.Empty;
            throw new Exception($"Connector '{connectorName}' requires a partition, " + 
                                $"but no default partition is set and no partition name is provided " +
                                $"in the containing catalog asset");
        }
        //Needs to be closed, but whatever, just important, that there are no partitions
        await engine.CloseLocation(location, token);
        // Null here, not an empty string, tells callers that partitions do not apply at all.
        return null; //This signalizes no partition defined
    }
}
