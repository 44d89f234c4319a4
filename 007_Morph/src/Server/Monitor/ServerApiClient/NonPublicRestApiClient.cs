/*
 * Sends the two monitor-only requests through the SDK rest client as POSTs.
 * InitRescueAdminLoginAsync returns the raw ApiResult and leaves failure handling to the caller,
 * while GetAuthNonceAsync throws on failure and returns only the nonce string.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.Monitor.ServerApiClient;
using Morph.Server.Monitor.ServerApiClient.Dto;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Helper;
using Morph.Server.Sdk.Model.InternalModels;

namespace Morph.Server.Monitor.ServerApiClient;

internal class NonPublicRestApiClient : INonPublicRestApiClient
{
    private readonly IRestClient _restClient;


    /// <summary>
    /// Initializes a new instance of the <see cref="NonPublicRestApiClient"/> class. 
    /// </summary>
    /// <exception cref="ArgumentNullException">Throws if restClient is null</exception>
    public NonPublicRestApiClient(IRestClient restClient)
    {
        // Null is rejected here so the request methods can use the client without checks.
        _restClient = restClient ?? throw new ArgumentNullException(nameof(restClient));
    }

#region Api-Specific Methods

    public async Task<ApiResult<RescueAdminLoginInitResponseDto>> InitRescueAdminLoginAsync(RescueAdminLoginInitRequestDto request, CancellationToken token)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var path = UrlHelper.JoinUrl("auth", "external", "windows", "admin-rescue-login");
        var headers = new HeadersCollection();
        // A failed call is not thrown here; MonitorServerApiClient.MapToResult turns it into an
        // exception.
        var res = await _restClient.PostAsync<RescueAdminLoginInitRequestDto, RescueAdminLoginInitResponseDto>
            (path, request, default, headers, token).ConfigureAwait(false);
        return res;
    }

    /// <summary>
    /// Requests an authentication nonce from the server
    /// </summary>
    /// <param name="cancellationToken">a token to use for cancellation</param>
    /// <returns>the nonce on success</returns>
    public async Task<string> GetAuthNonceAsync(CancellationToken cancellationToken)
    {
        var path = "auth/nonce";
        // The empty request DTO is still sent as the POST body.
        var response = await this._restClient
            .PostAsync<GenerateNonceRequestDto, GenerateNonceResponseDto>(path, new GenerateNonceRequestDto(), null,
                new HeadersCollection(), cancellationToken);
        // Throws for a failed result, so Data is only read after success.
        response.ThrowIfFailed();

        return response.Data.Nonce;
    }

#endregion
}
