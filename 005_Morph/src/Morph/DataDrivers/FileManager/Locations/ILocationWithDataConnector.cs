using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;

namespace Morph.DataDrivers.FileManager.Locations;

/// <summary>
/// Location backed by a data connector. The connector can be set directly, or resolved by name
/// through a provider.
/// </summary>
public interface ILocationWithDataConnector : ILocation
{
    /// <summary>
    /// set connector provider
    /// </summary>
    /// <param name="connectorProvider"></param>
    void UseConnectorProvider(Func<string,Task<DataConnectorBase>> connectorProvider);

    /// <summary>
    /// set a specific connector
    /// </summary>
    /// <param name="connector"></param>
    void UseConnector(DataConnectorBase connector);

    /// <summary>
    /// gets a configured data connector associated with this location
    /// </summary>
    Task<DataConnectorBase> GetConnectorAsync(CancellationToken token);

    /// <summary>
    /// data connector name
    /// </summary>
    string ConnectorName { get; }
}
