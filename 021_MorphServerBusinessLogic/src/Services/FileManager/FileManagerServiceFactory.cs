/*
 * Builds file manager engines and ready-to-use sessions for a server space, using either a
 * connector-backed location or the space's public folder. A request enters through the context or
 * descriptor overload of CreateSession, which routes to the connector path or the public folder
 * path. Both paths create a fresh in-memory session pool, build an engine over it through
 * CreateEngine, open a location, read its capabilities and hand all of these to a
 * FileManagerSession that then owns them. Connector lookup goes through GetConnectorByNameOrThrow,
 * which also rejects connectors with no matching location type. If a step fails after the pool
 * exists, the engine and pool are disposed before the exception propagates.
 */
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.FileManager.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.FileManager;

using DataDrivers.FileManager;
using DataDrivers.FileManager.Locations;
using DataDrivers.FileTransfer.SessionPool;
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;

/// <summary>
/// Implementation of the concrete factory class for File Manager related services
/// </summary>
public class FileManagerServiceFactory : IFileManagerServiceFactory
{
    /// <summary>
    /// Supplies the data connector collection of a space; it is read both when the engine asks for
    /// connectors and when a connector is looked up by name.
    /// </summary>
    private readonly ISpaceSharedConnectorsService _spaceSharedConnectorsService;
    private readonly IFileManagerEngineFactory _fileBrowserEngineFactory;
    private readonly IComputingAgentResolvingService _computingAgentResolvingService;

    /// <summary>
    /// Default constructor injecting the required dependencies
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public FileManagerServiceFactory(ISpaceSharedConnectorsService spaceSharedConnectorsService, IFileManagerEngineFactory fileBrowserEngineFactory, IComputingAgentResolvingService computingAgentResolvingService)
    {
        if (spaceSharedConnectorsService == null)
        {
            throw new ArgumentNullException("spaceSharedConnectorsService");
        }

        if (fileBrowserEngineFactory == null)
        {
            throw new ArgumentNullException("fileBrowserEngineFactory");
        }

        _spaceSharedConnectorsService = spaceSharedConnectorsService;
        _fileBrowserEngineFactory = fileBrowserEngineFactory;
        // All three dependencies are required, so a null argument fails construction; this one
        // uses a throw expression instead of a separate check.
        _computingAgentResolvingService = computingAgentResolvingService ?? throw new ArgumentNullException(nameof(computingAgentResolvingService));
    }

    /// <summary>
    /// Create a new file browser engine based on the specified space
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public async Task<FileManagerEngine> CreateEngine(IServerSpace serverSpace, IFileSessionPool fileSessionPool, CancellationToken cancellationToken)
    {
        if (serverSpace == null)
        {
            throw new ArgumentNullException(nameof(serverSpace));
        }

        if (fileSessionPool == null)
        {
            throw new ArgumentNullException(nameof(fileSessionPool));
        }

        // The connector provider is a lambda, so the space's connector collection is fetched each
        // time the engine invokes it rather than here, and GetOrThrow raises any lookup failure at
        // that point. The server link provider returns null, and the location repository, server
        // connection provider and license filter are passed as null.
        return await _fileBrowserEngineFactory.BuildEngineAsync(
            connectorProvider: () => _spaceSharedConnectorsService.GetDataConnectorsCollection(serverSpace).GetOrThrow(),
            serverLinkProvider: () => null,
            fileSessionPool,
            locationRepository: null,
            serverConnectionProvider: null,
            licenseFilter: null,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Retrieve an existing connector from the specified space or throws exception
    /// </summary>
    /// <exception cref="ConnectorNotFoundException"></exception>
    /// <exception cref="ConnectorNotSupportedException"></exception>
    public DataConnectorBase GetConnectorByNameOrThrow(IServerSpace serverSpace, string connectorName)
    {
        // FindByKey matches the connector name against the space's connector collection; a null
        // result means no connector has that key.
        var dataConnector = _spaceSharedConnectorsService.GetDataConnectorsCollection(serverSpace).GetOrThrow().FindByKey(connectorName);
        if (dataConnector == null)
        {
            throw new ConnectorNotFoundException(connectorName);
        }

        // A connector is usable only if LocationTypeResolver maps it to some location type; one
        // with no match cannot be opened as a file manager location.
        if (!LocationTypeResolver.GetMatchingLocationTypeFor(dataConnector).HasValue)
        {
            throw new ConnectorNotSupportedException(dataConnector);
        }

        return dataConnector;
    }

    public Task<FileManagerSession> CreateSession(
        FileManagerSessionContext sessionContext,
        CancellationToken cancellationToken)
    {
        if (sessionContext == null)
            throw new ArgumentNullException(nameof(sessionContext));

        // Unwraps the context so that both the session key and the optional location descriptor
        // reach the descriptor-based overload.
        return CreateSession(sessionContext.Space, sessionContext.SessionKey, sessionContext.LocationDescriptor, cancellationToken);
    }

    /// <summary>
    /// A null descriptor is handled like ConnectorBased, so callers that never set one get the
    /// connector session named by the session key. PublicFolder ignores the key and uses the
    /// space's configured folder. Any other descriptor subtype throws ArgumentException naming its
    /// runtime type.
    /// </summary>
    public Task<FileManagerSession> CreateSession(
        IServerSpace serverSpace,
        FileManagerSessionKey sessionKey,
        FileManagerLocationDescriptor? descriptor,
        CancellationToken cancellationToken) =>
        descriptor switch
        {
            FileManagerLocationDescriptor.ConnectorBased => CreateSession(serverSpace, sessionKey, cancellationToken),
            FileManagerLocationDescriptor.PublicFolder => CreatePublicFolderSession(serverSpace, cancellationToken),
            null => CreateSession(serverSpace, sessionKey, cancellationToken),
            _ => throw new ArgumentException($"Unsupported location descriptor type: {descriptor.GetType().Name}")
        };

    public async Task<FileManagerSession> CreateSession(
        IServerSpace serverSpace,
        FileManagerSessionKey sessionKey,
        CancellationToken cancellationToken)
    {
        if (serverSpace == null)
            throw new ArgumentNullException(nameof(serverSpace));

        if (sessionKey == null)
            throw new ArgumentNullException(nameof(sessionKey));

        // The connector is resolved before the pool and engine exist, so a missing or unsupported
        // connector throws with nothing to clean up.
        var dataConnector = GetConnectorByNameOrThrow(serverSpace, sessionKey.ConnectorName);

        // Each session gets its own pool, and the engine is built on it. Both are released
        // together, either in the catch below or later by FileManagerSession.Dispose.
        var sessionPool = new InMemorySessionPool();
        FileManagerEngine engine = null;
        try
        {
            engine = await CreateEngine(serverSpace, sessionPool, cancellationToken);
            var location = await engine.OpenLocation(dataConnector, cancellationToken);
            // The session keeps the location as ILocationWithDataConnector so that it can later
            // open a copy from the same connector; a location of any other kind ends in
            // SystemFailureException.
            var locationWithDataConnector = location as ILocationWithDataConnector;
            if (locationWithDataConnector == null)
            {
                throw new SystemFailureException(
                    $"Opened location for connector '{dataConnector.Name}' of type '{dataConnector.GetType().Name}' is not a {nameof(ILocationWithDataConnector)}");
            }

            if (sessionKey.PartitionName == null && location.HasPartitions)
                throw new Exception("partitionName parameter is required");

            // A non-empty partition name on a location without partitions is rejected. On a
            // partitioned location, the named partition must exist, and the location is then
            // switched to it.
            if (!string.IsNullOrEmpty(sessionKey.PartitionName) && !location.HasPartitions)
                throw new PartitionsNotSupportedException(dataConnector);

            if (location.HasPartitions)
            {
                var partitions = await location.GetPartitions(cancellationToken);
                // FindPartitionByName returns null when no partition matches, and that becomes an
                // ArgumentException carrying the requested name.
                var partition = Partition.FindPartitionByName(partitions, sessionKey.PartitionName);
                if (partition == null)
                    throw new ArgumentException("Partition '" + sessionKey.PartitionName + "' not found");

                await location.ChangePartition(partition, cancellationToken);
            }

            // Capabilities are read after any partition change and stored with the session, which
            // exposes them through its Capabilities property.
            var capabilities = await location.GetCapabilities(cancellationToken);

            return new FileManagerSession(sessionPool, engine, locationWithDataConnector, capabilities);
        }
        catch (Exception)
        {
            (engine as IDisposable)?.Dispose();
            // No FileManagerSession has taken ownership yet, so both resources are freed here. The
            // engine cast is null-safe because engine stays null when CreateEngine itself throws.
            // The bare throw keeps the original exception and stack.
            sessionPool.Dispose();
            throw;
        }
    }

    /// <summary>
    /// This public folder variant has no connector lookup or partition handling; the folder path
    /// comes from the space settings.
    /// </summary>
    private async Task<FileManagerSession> CreatePublicFolderSession(IServerSpace serverSpace, CancellationToken cancellationToken)
    {
        if (serverSpace == null)
            throw new ArgumentNullException(nameof(serverSpace));

        var publicFolderPath = serverSpace.SpaceSettings.PublicFolder;
        // A null, empty or whitespace-only path fails before any pool or engine is allocated.
        if (string.IsNullOrWhiteSpace(publicFolderPath))
            throw new InvalidOperationException("Public folder is not configured for this space.");

        var sessionPool = new InMemorySessionPool();
        FileManagerEngine engine = null;
        try
        {
            engine = await CreateEngine(serverSpace, sessionPool, cancellationToken);
            // The location is constructed directly around the engine and folder path instead of
            // being opened through engine.OpenLocation. It receives the computing agent resolver
            // given to this factory.
            var location = new PublicFolderLocation(engine, serverSpace, publicFolderPath, _computingAgentResolvingService);

            var capabilities = await location.GetCapabilities(cancellationToken);

            return new FileManagerSession(sessionPool, engine, location, capabilities);
        }
        catch (Exception)
        {
            (engine as IDisposable)?.Dispose();
            sessionPool.Dispose();
            throw;
        }
    }
}
