/*
 * Queries Graph users by principal id, returning an array wrapper of user DTOs.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.RestApi;

namespace Morph.Server.BusinessLogic.Clients.Graph;

public interface IGraphUsersClient
{
    Task<ApiResult<GraphArrayDto<GraphUserDto>>> GetAsync(string principalId, CancellationToken cancellationToken);
}
