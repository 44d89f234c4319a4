/*
 * Fetches Graph memberOf entries as an array wrapper of DTOs inside an ApiResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.RestApi;

namespace Morph.Server.BusinessLogic.Clients.Graph;

public interface IGraphMemberOfClient
{
    Task<ApiResult<GraphArrayDto<GraphMemberOfDto>>> GetAsync(CancellationToken cancellationToken);
}
