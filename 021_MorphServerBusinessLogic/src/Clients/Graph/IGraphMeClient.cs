/*
 * Reads the signed-in Graph user's DTO and exposes a sub-client for that user's memberships.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.RestApi;

namespace Morph.Server.BusinessLogic.Clients.Graph;

public interface IGraphMeClient
{
    IGraphMemberOfClient MemberOf { get; }
    Task<ApiResult<GraphUserDto>> GetAsync(CancellationToken cancellationToken);
}
