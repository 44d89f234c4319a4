/*
 * Looks up a Microsoft Graph application by client id and wraps the DTO in an ApiResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.RestApi;

namespace Morph.Server.BusinessLogic.Clients.Graph;

public interface IGraphApplicationsClient
{
    Task<ApiResult<GraphApplicationDto>> GetByClientIdAsync(string clientId, CancellationToken cancellationToken);
}
