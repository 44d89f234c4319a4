/*
 * Queries Graph groups by name, returning an array wrapper of group DTOs in an ApiResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.RestApi;

namespace Morph.Server.BusinessLogic.Clients.Graph;

public interface IGraphGroupsClient
{
    Task<ApiResult<GraphArrayDto<GraphGroupDto>>> GetAsync(string name, CancellationToken cancellationToken);
}
