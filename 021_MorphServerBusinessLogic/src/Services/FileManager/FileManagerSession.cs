using Morph.CSContracts.Capabilities;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.FileManager;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DataDrivers.FileManager;
using DataDrivers.FileTransfer.SessionPool;
using DataDrivers.FileManager.Locations;

/// <summary>
/// Ponded resources necessary for REST interaction with a given file manager user session
/// </summary>
public class FileManagerSession : IDisposable
{
    private readonly IFileSessionPool _sessionPool;
    private readonly FileManagerEngine _fileManagerEngine;

    public ILocation DefaultLocation { get; }
    public LocationType LocationType => DefaultLocation.LocationType;
    public ISet<FileManagerCapability> Capabilities { get; }

    /// <summary>
    /// Default constructor
    /// </summary>
    public FileManagerSession(IFileSessionPool sessionPool, FileManagerEngine fileManagerEngine, ILocation location, ISet<FileManagerCapability> capabilities)
    {
        if (sessionPool == null)
            throw new ArgumentNullException(nameof(sessionPool));

        if (fileManagerEngine == null)
            throw new ArgumentNullException(nameof(fileManagerEngine));

        if (location == null)
            throw new ArgumentNullException(nameof(location));

        if (capabilities == null)
            throw new ArgumentNullException(nameof(capabilities));

        _sessionPool = sessionPool;
        _fileManagerEngine = fileManagerEngine;
        DefaultLocation = location;
        Capabilities = capabilities;
    }

    /// <summary>
    /// Dispose ponded resources
    /// </summary>
    public void Dispose()
    {
        // The engine is disposed before the pool it was built on.
        _fileManagerEngine.Dispose();
        _sessionPool.Dispose();
    }

    /// <summary>
    /// Procure a cloned instance of the location owned by the current file manager session. (this will also re-apply the current <see cref="Partition"/>)
    /// NOTE: The caller assumes the responsibility of closing this location instance!
    /// </summary>
    public async Task<ILocation> OpenNewLocation(CancellationToken cancellationToken)
    {
        // Connector-backed locations are reopened through the engine from their connector, and the
        // default location's partition is reapplied. Any other location is cloned instead.
        if (DefaultLocation is ILocationWithDataConnector locationWithConnector)
        {
            var connector = await locationWithConnector.GetConnectorAsync(cancellationToken);
            if (connector == null!)
                throw new InvalidOperationException("Connector is not available for the current location.");

            var newLocation = await _fileManagerEngine.OpenLocation(DefaultLocation.LocationType, connector, cancellationToken);
            // The new location is switched only when it reports partitions, using the default
            // location's current partition.
            if (newLocation.HasPartitions)
                await newLocation.ChangePartition(DefaultLocation.Partition, cancellationToken);

            return newLocation;
        }

        return DefaultLocation.Clone();
    }

    /// <summary>
    /// Close a (previously open) location
    /// </summary>
    /// <param name="location">location to close</param>
    /// <param name="cancellationToken">abort request </param>
    public Task CloseLocation(ILocation location, CancellationToken cancellationToken)
    {
        return _fileManagerEngine.CloseLocation(location, cancellationToken);
    }

    /// <summary>
    /// Retrieve a new <see cref="FileTaskBuilder"/> bound to the current <see cref="FileManagerSession"/>
    /// </summary>
    public FileTaskBuilder GetTaskBuilder() => _fileManagerEngine.ThrowOnErrors(true);
}
