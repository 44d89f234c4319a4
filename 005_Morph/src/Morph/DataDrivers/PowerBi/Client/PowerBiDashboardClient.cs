/*
 * Lists dashboards and requests dashboard embed tokens from the Power BI REST API. URLs are built
 * from the base client's URL constants, and the inherited helpers send the request and wrap the
 * response in ApiResult.
 */
using Microsoft.FSharp.Core;

using Morph.DataDrivers.PowerBi.Client.Dto;
using Morph.DataDrivers.RestApi;
using Morph.FSContracts;

using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.PowerBi.Client;

public sealed class PowerBiDashboardClient : PowerBiBaseClient, IPowerBiDashboardClient
{
    public PowerBiDashboardClient(HttpClient httpClient, AccessTokenProvider tokenProvider)
        : base(httpClient, tokenProvider) {
    }

    public async Task<ApiResult<DashboardsListResponseDto>> GetDashboardsListAsync(FSharpOption<Guid> workSpaceId,
        CancellationToken cancellationToken) {
        // A Some workspace id scopes the listing to that workspace's dashboards; None falls back
        // to the root dashboards URL.
        string url = workSpaceId.Match(x => $"{WorkSpaceUrlPrexix}/{x}/{DashboardTypeSuffix}", () => $"{DashboardsRootUrl}");
        return await GetAsyncApiResult<DashboardsListResponseDto>(url, cancellationToken);
    }

    public async Task<ApiResult<DashboardEmbedTokenResponseDto>> GenerateViewTokenAsync(Guid workspaceId, Guid dashboardId,
        CancellationToken cancellationToken) {
        string url = $@"{WorkSpaceUrlPrexix}/{workspaceId}/{DashboardTypeSuffix}/{dashboardId}/{EmbedTokenUrlSuffix}";
        // The token is requested by POST with a newly constructed, default request body.
        return await SendAsyncApiResult<DashboardEmbedTokenResponseDto, DashboardViewTokenRequestDto>(HttpMethod.Post, url,
            new DashboardViewTokenRequestDto(), cancellationToken);
    }
}
