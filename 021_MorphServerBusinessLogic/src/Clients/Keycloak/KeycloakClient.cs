/*
 * Sends GET requests for Keycloak groups and users and returns typed ApiResult values. The
 * constructor sets up the injected HttpClient once with base address, timeout and default headers.
 * After that, every request passes through BeforeRequestConstructed, which attaches a bearer token
 * when the provider returns one. Failed responses pass through BuildErrorFromResponse, which turns
 * them into exceptions. The query methods only build a relative path and optional query
 * parameters, then hand off to the base class.
 */
namespace Morph.Server.BusinessLogic.Clients.Keycloak;

using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;
using Morph.DataDrivers.BridaRen;
using Morph.DataDrivers.RestApi;
using Newtonsoft.Json;

/// <summary>
/// The client used for communicating with the Keycloak API.
/// </summary>
public class KeycloakClient : BaseJsonApiClient, IKeycloakClient
{
    /// <summary>
    /// Applied to the HttpClient in the constructor, so a single request can run for up to 120
    /// seconds before it times out.
    /// </summary>
    private static TimeSpan DefaultTimeout { get; } = TimeSpan.FromSeconds(120);

    private readonly AccessTokenProvider _tokenProvider;

    /// <summary>
    /// Holds the realm permission name quoted in the message returned for a 403 response.
    /// </summary>
    private static class Permissions
    {
        public const string ViewUsers = "view-users";
    }

    /// <summary>
    /// Constructs the KeycloakApiClient instance.
    /// </summary>
    public KeycloakClient(HttpClient client, Uri baseUrl, AccessTokenProvider tokenProvider) : base(client)
    {
        // The provider is invoked on every request, so a missing one is rejected here rather than
        // failing later as a null delegate call.
        if (tokenProvider == null)
            throw new ArgumentNullException(nameof(tokenProvider));

        _tokenProvider = tokenProvider;

        // finish setting up HTTP client
        SetupHttpClient(client, baseUrl, DefaultTimeout);
    }

    /// <summary>
    /// Changes the HttpClient instance that was passed in, so these settings also apply to any
    /// other code holding that same instance.
    /// </summary>
    private static void SetupHttpClient(HttpClient httpClient, Uri baseUrl, TimeSpan timeout)
    {
        // Relative paths such as "groups" resolve against this address. Under URI rules, the last
        // segment of the base is kept only when the address ends with a slash.
        httpClient.BaseAddress = NetworkUtil.MakeUriWithSlash(baseUrl);
        httpClient.Timeout = timeout;
        
        // cleanup for case of re-use
        httpClient.DefaultRequestHeaders.Accept.Clear();
        
        // default, commutational setting like encoding
        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json") { CharSet = "utf-8" });

        // authorization related setup
        httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true };
        httpClient.DefaultRequestHeaders.Add("Connection", "Keep-Alive");
        httpClient.DefaultRequestHeaders.Add("Keep-Alive", "timeout=600");
    }

    protected override void BeforeRequestConstructed(
        System.Collections.Generic.IDictionary<string, string> urlParameters,
        System.Collections.Generic.IDictionary<string, string> headerParameters)
    {
        base.BeforeRequestConstructed(urlParameters, headerParameters);

        // Called for each request rather than cached, so a renewed token is used without
        // rebuilding the client. A null token sends the request with no Authorization header.
        var token = _tokenProvider();

        if (token != null)
        {
            headerParameters["Authorization"] = $"Bearer {token}";
        }
    }

    protected override async Task<Exception> BuildErrorFromResponse(HttpResponseMessage response,
        string message = null)
    {
        // The body is read before the status check, even though the 403 branch does not use it.
        var responseContent = await response.Content.ReadAsStringAsync();

        if (response.StatusCode == HttpStatusCode.Forbidden)
        {
            return new GenericApiException($"Insufficient permissions to perform the request. Ensure '{Permissions.ViewUsers}' is granted to the client in the corresponding realm.");
        }

        if (!string.IsNullOrWhiteSpace(responseContent))
        {
            try
            {
                // Error is marked Required.Always, so a JSON body without an "error" property
                // throws, and so does non-JSON text. Both cases end in the ResponseParseException
                // below, which carries the raw body. An empty or whitespace-only body skips this
                // and goes to the base handling.
                var errorDto = JsonConvert.DeserializeObject<KeycloakErrorDto>(responseContent);
                return new GenericApiException(errorDto.Error);
            }
            catch (Exception)
            {
                return new ResponseParseException("An error occurred while deserializing the response", responseContent);
            }
        }

        return await base.BuildErrorFromResponse(response, message);
    }

    // apis

    public async Task<ApiResult<KeycloakGroupDto>> GetGroupAsync(string id, CancellationToken cancellationToken = default)
    {
        // The id is put into the path as given, for example "groups/abc", relative to the base
        // address.
        return await base.GetAsyncApiResult<KeycloakGroupDto>($"groups/{id}", cancellationToken);

    }

    public async Task<ApiResult<KeycloakGroupDto[]>> GetGroupsAsync(string search = null, bool? exact = default,
        CancellationToken cancellationToken = default)
    {
        // briefRepresentation is sent on every call, while exact and search are added only when
        // supplied.
        var query = new System.Collections.Generic.Dictionary<string, string>
        {
            ["briefRepresentation"] = "true",
        };
        if (exact.HasValue)
        {
            // A nullable bool's ToString gives "True" or "False", which is lowered here to "true"
            // or "false". A null value leaves the parameter out.
            query["exact"] = exact.ToString().ToLowerInvariant();
        }

        if (!string.IsNullOrEmpty(search))
        {
            query["search"] = search;
        }

        return await base.GetAsyncApiResult<KeycloakGroupDto[]>($"groups", cancellationToken, query);
    }

    public async Task<ApiResult<KeycloakUserDto>> GetUserAsync(string id, CancellationToken cancellationToken = default)
    {
        return await base.GetAsyncApiResult<KeycloakUserDto>($"users/{id}", cancellationToken);
    }

    public async Task<ApiResult<KeycloakUserDto[]>> GetUsersAsync(string username = null, string email = null, bool? exact = default, CancellationToken cancellationToken = default)
    {
        // Starts empty, so a call with no arguments sends no query parameters at all.
        var query = new System.Collections.Generic.Dictionary<string, string>();

        if (exact.HasValue)
        {
            query["exact"] = exact.ToString().ToLowerInvariant();
        }

        if (!string.IsNullOrEmpty(username))
        {
            query["username"] = username;
        }
            
        if (!string.IsNullOrEmpty(email))
        {
            query["email"] = email;
        }
        
        return await base.GetAsyncApiResult<KeycloakUserDto[]>($"users", cancellationToken, query);
    }

    public async Task<ApiResult<KeycloakGroupShortDto[]>> GetUserGroupsAsync(string id, CancellationToken cancellationToken = default)
    {
        // Returns the short group form, which lacks the subgroup count that KeycloakGroupDto adds.
        return await base.GetAsyncApiResult<KeycloakGroupShortDto[]>($"users/{id}/groups", cancellationToken);
    }
}
