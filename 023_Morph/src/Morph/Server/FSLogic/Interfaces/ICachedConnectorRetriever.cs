using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Retrieves connector from cache, or create a new one if the connector is not already cached
/// </summary>
public interface ICachedConnectorRetriever
{
    /// <summary>
    /// Gets connection by name, or creates a new instance if it not exists yet
    /// </summary>
    /// <param name="repositoryToken"></param>
    /// <param name="connectorName"></param>
    Task<FSharpOption<DataConnectorBase>> GetConnectorByNameAsync(Models.RepositoryCachingDetails repositoryToken, Models.ConnectorName connectorName);
}
