/*
 * Asynchronously fetches data connectors and the mutable state provider for the repository
 * described by RepositoryCachingDetails.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;
using Morph.CSContracts.MutableStateProvider;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

public interface ICachedRepositoryService
{
    Task<CachedDataConnectorCollection> GetDataconnectorsAsync(RepositoryCachingDetails repositoryToken);

    Task<MutableStateProviderBase> GetMutableStateProvider(RepositoryCachingDetails repositoryToken);
}
