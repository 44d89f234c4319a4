using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    /// <summary>
    /// Builds the start profile of a catalog computation from its start options.
    /// </summary>
    public interface ICatalogItemStartProfileBuilder<in TStartOptions>
        where TStartOptions : CatalogStartOptions
    {
        Task<CatalogStartProfile> BuildProfileAsync(IServerSpace serverSpace, TStartOptions catalogStartOptions, CancellationToken token);
    }
}
