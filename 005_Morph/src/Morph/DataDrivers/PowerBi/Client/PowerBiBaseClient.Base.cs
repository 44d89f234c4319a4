using System;
using System.Collections.Generic;
using System.Net.Http;
using Morph.DataDrivers.RestApi;

namespace Morph.DataDrivers.PowerBi.Client;

/// <summary>
/// Base of the Power BI REST API clients: JSON bodies, paths relative to the HTTP client's base
/// address, and a bearer token taken from the token provider for every request.
/// </summary>
public abstract class PowerBiBaseClient : BaseJsonApiClient
{
    /// <summary>
    /// Gives the current access token; asked for each request, so a renewed token is used at once.
    /// </summary>
    public delegate string AccessTokenProvider();

    /// <summary>Path of the workspaces (groups) of the signed-in user.</summary>
    protected const string WorkSpaceUrlPrexix = "myorg/groups";

    /// <summary>Path segment of the dashboards of a workspace.</summary>
    protected const string DashboardTypeSuffix = "dashboards";

    /// <summary>Path of the dashboards of "My workspace".</summary>
    protected const string DashboardsRootUrl = "myorg/dashboards";

    /// <summary>Path segment of the embed token request of an item.</summary>
    protected const string EmbedTokenUrlSuffix = "GenerateToken";

    private readonly AccessTokenProvider tokenProvider;

    protected PowerBiBaseClient(HttpClient httpClient, AccessTokenProvider tokenProvider)
        : base(httpClient)
    {
        this.tokenProvider = tokenProvider ?? throw new ArgumentNullException(nameof(tokenProvider));
    }

    /// <summary>
    /// Adds the bearer authorization header to each request.
    /// </summary>
    protected override void BeforeRequestConstructed(IDictionary<string, string> urlParameters, IDictionary<string, string> headerParameters)
    {
        base.BeforeRequestConstructed(urlParameters, headerParameters);
        headerParameters["Authorization"] = "Bearer " + tokenProvider();
    }

    /// <summary>
    /// A path written with a leading "/" (the dataflow paths, "/groups/...") is taken below the client's base
    /// address: resolved as it stands, it would replace the base path ("v1.0/myorg/") with the server root.
    /// </summary>
    protected override HttpRequestMessage BuildHttpRequest(HttpMethod httpMethod, string path, HttpContent httpContent, IDictionary<string, string> urlParameters, IDictionary<string, string> headerParameters)
    {
        if (UriKind == UriKind.Relative && path != null && path.StartsWith("/", StringComparison.Ordinal))
        {
            path = path.TrimStart('/');
        }
        return base.BuildHttpRequest(httpMethod, path, httpContent, urlParameters, headerParameters);
    }
}
