/*
 * Server calls kept off the public client: starting a rescue admin login from a request DTO, and
 * fetching an authentication nonce. Both can be cancelled.
 */
using Morph.Server.Monitor.ServerApiClient.Dto;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.Sdk.Model.InternalModels;

namespace Morph.Server.Monitor.ServerApiClient;

internal interface INonPublicRestApiClient
{
    public Task<ApiResult<RescueAdminLoginInitResponseDto>> InitRescueAdminLoginAsync(
        RescueAdminLoginInitRequestDto request, CancellationToken token);

    public Task<string> GetAuthNonceAsync(CancellationToken cancellationToken);
}
