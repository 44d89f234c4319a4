using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.RestApi;
using Morph.Server.BusinessLogic.Authentication.Entra;

namespace Morph.Server.BusinessLogic.Clients.Graph;

/// <summary>
/// Makes the Microsoft Graph clients of an Entra application: one with the application's own token (client
/// credentials), one with the token of the user who signed in with the given code.
/// </summary>
public class GraphClientFactory : IGraphClientFactory
{
    private readonly IEntraAuthenticator _authenticator;
    private readonly IHttpClientFactory _httpClientFactory;

    public GraphClientFactory(IEntraAuthenticator authenticator, IHttpClientFactory httpClientFactory)
    {
        _authenticator = authenticator;
        _httpClientFactory = httpClientFactory;
    }

    public async Task<IGraphClient> GetForClientAsync(EntraCredentials configuration, CancellationToken cancellationToken)
    {
        var token = await _authenticator.GetClientTokenAsync(configuration, cancellationToken).ConfigureAwait(false);
        return new GraphClient(_httpClientFactory.CreateClient(), () => token);
    }

    public async Task<IGraphClient> GetForUserAsync(EntraCredentials configuration, string code, CancellationToken cancellationToken)
    {
        var token = await _authenticator.GetUserTokenAsync(configuration, code, cancellationToken).ConfigureAwait(false);
        return new GraphClient(_httpClientFactory.CreateClient(), () => token);
    }
}

/// <summary>
/// The Microsoft Graph (v1.0) calls of an Entra provider: the users with a user principal name, the groups with a
/// display name, the signed-in user and the groups it is a member of, the application with a client id.
/// </summary>
public class GraphClient : BaseJsonApiClient, IGraphClient, IGraphUsersClient, IGraphGroupsClient, IGraphMeClient, IGraphMemberOfClient, IGraphApplicationsClient
{
    private static readonly Uri BaseUrl = new("https://graph.microsoft.com/v1.0/");

    private readonly AccessTokenProvider _tokenProvider;

    public GraphClient(HttpClient client, AccessTokenProvider tokenProvider) : base(client)
    {
        _tokenProvider = tokenProvider ?? throw new ArgumentNullException(nameof(tokenProvider));
        client.BaseAddress = BaseUrl;
        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
    }

    public IGraphUsersClient Users => this;
    public IGraphGroupsClient Groups => this;
    public IGraphMeClient Me => this;
    public IGraphApplicationsClient Applications => this;
    public IGraphMemberOfClient MemberOf => this;

    protected override void BeforeRequestConstructed(IDictionary<string, string> urlParameters, IDictionary<string, string> headerParameters)
    {
        base.BeforeRequestConstructed(urlParameters, headerParameters);
        headerParameters["Authorization"] = $"Bearer {_tokenProvider()}";
    }

    Task<ApiResult<GraphArrayDto<GraphUserDto>>> IGraphUsersClient.GetAsync(string principalId, CancellationToken cancellationToken) =>
        GetAsyncApiResult<GraphArrayDto<GraphUserDto>>("users", cancellationToken, Filter("userPrincipalName", principalId));

    Task<ApiResult<GraphArrayDto<GraphGroupDto>>> IGraphGroupsClient.GetAsync(string name, CancellationToken cancellationToken) =>
        GetAsyncApiResult<GraphArrayDto<GraphGroupDto>>("groups", cancellationToken, Filter("displayName", name));

    Task<ApiResult<GraphUserDto>> IGraphMeClient.GetAsync(CancellationToken cancellationToken) =>
        GetAsyncApiResult<GraphUserDto>("me", cancellationToken);

    Task<ApiResult<GraphArrayDto<GraphMemberOfDto>>> IGraphMemberOfClient.GetAsync(CancellationToken cancellationToken) =>
        GetAsyncApiResult<GraphArrayDto<GraphMemberOfDto>>("me/memberOf", cancellationToken);

    public Task<ApiResult<GraphApplicationDto>> GetByClientIdAsync(string clientId, CancellationToken cancellationToken) =>
        GetAsyncApiResult<GraphApplicationDto>($"applications(appId='{Uri.EscapeDataString(Quote(clientId))}')", cancellationToken);

    // An OData string literal: a quote in the value is doubled.
    private static string Quote(string value) => (value ?? string.Empty).Replace("'", "''");

    private static Dictionary<string, string> Filter(string property, string value) =>
        new() { ["$filter"] = $"{property} eq '{Quote(value)}'" };
}
