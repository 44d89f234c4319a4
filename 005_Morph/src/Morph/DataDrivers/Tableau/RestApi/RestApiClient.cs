using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau.RestApi.DTO;
using Morph.DataDrivers.Tableau.RestApi.Exceptions;
using Project = Morph.DataDrivers.Tableau.RestApi.DTO.Project;

namespace Morph.DataDrivers.Tableau.RestApi;

/// <summary>
/// A signed-in session with one site of a Tableau Server, on the REST API version the server
/// reports (capped by the caller). The sign-in is kept on the connector's state, so other clients
/// of the same connector reuse it until it expires.
/// </summary>
public sealed partial class RestApiClient : IDisposable
{
    // serverinfo is the first endpoint that needs no sign-in; it exists from API 2.4 on.
    private static readonly Version ServerInfoApiVersion = new Version(2, 4);

    private readonly TableauDataConnectorBase connector;
    private readonly HttpClient httpClient;
    private TableauAuthData authData;

    private RestApiClient(TableauDataConnectorBase connector, HttpClient httpClient, Version apiVersion)
    {
        this.connector = connector;
        this.httpClient = httpClient;
        ApiVersion = apiVersion;
    }

    public Version ApiVersion { get; }

    public static Task<RestApiClient> CreateAuthorizedAsync(TableauDataConnectorBase connector, CancellationToken cancellationToken)
        => CreateAuthorizedAsync(connector, null, cancellationToken);

    /// <summary>
    /// The API version is the one the server reports, lowered to maxSupportedRestApiVersion when
    /// that is given and older.
    /// </summary>
    public static async Task<RestApiClient> CreateAuthorizedAsync(TableauDataConnectorBase connector, Version maxSupportedRestApiVersion, CancellationToken cancellationToken)
    {
        if (connector == null)
            throw new ArgumentNullException(nameof(connector));

        // Rooted, so that a host given with an API suffix (".../api/3.19") still reaches "/api/".
        var httpClient = CreateHttpClient(new Uri(NetworkUtil.MakeUriWithSlash(connector.HostAsUri), "/api/"));
        try
        {
            var serverInfoDoc = await SendAsync(httpClient, new Request(HttpMethod.Get, VersionPath(ServerInfoApiVersion) + "/serverinfo"), cancellationToken);
            var apiVersion = ServerInfo.Parse(serverInfoDoc).RestApiVersion;
            if (maxSupportedRestApiVersion != null && maxSupportedRestApiVersion < apiVersion)
                apiVersion = maxSupportedRestApiVersion;

            var client = new RestApiClient(connector, httpClient, apiVersion);
            await client.AuthorizeAsync(false, cancellationToken);
            return client;
        }
        catch
        {
            httpClient.Dispose();
            throw;
        }
    }

    public async Task<View> GetViewAsync(string viewId, CancellationToken token)
    {
        StringUtil.EnsureNonEmptyStringArgument(viewId, nameof(viewId));
        var doc = await SendAuthorizedAsync(HttpMethod.Get, "views/" + Uri.EscapeDataString(viewId), token);
        return View.ParseView(doc);
    }

    public async Task<View?> GetViewIfExistsAsync(string viewId, CancellationToken token)
    {
        try
        {
            return await GetViewAsync(viewId, token);
        }
        catch (TableauServerRestApiException e) when (e.Code == RestApiConstants.ErrorCodes.VIEW_NOT_FOUND)
        {
            return null;
        }
    }

    public async Task<Workbook?> GetWorkbookIfExistsAsync(string workbookId, CancellationToken token)
    {
        StringUtil.EnsureNonEmptyStringArgument(workbookId, nameof(workbookId));
        try
        {
            return Workbook.ParseWorkbook(await SendAuthorizedAsync(HttpMethod.Get, "workbooks/" + Uri.EscapeDataString(workbookId), token));
        }
        catch (TableauServerRestApiException e) when (e.Code == RestApiConstants.ErrorCodes.WORKBOOK_NOT_FOUND)
        {
            return null;
        }
    }

    public async Task<List<View>> QueryViewsForWorkbookAsync(string workbookId, CancellationToken token)
    {
        StringUtil.EnsureNonEmptyStringArgument(workbookId, nameof(workbookId));
        return View.ParseViews(await SendAuthorizedAsync(HttpMethod.Get, "workbooks/" + Uri.EscapeDataString(workbookId) + "/views", token)).ToList();
    }

    public Task<List<Project>> QueryAllProjectsAsync(CancellationToken token)
        => QueryAllPagesAsync("projects", null, Project.ParseProjects, token);

    public async Task<List<Project>> QueryProjectsAsync(int pageNumber, string filterExpression, CancellationToken token)
        => Project.ParseProjects(await QueryPageAsync("projects", pageNumber, filterExpression, token)).ToList();

    public Task<List<Workbook>> QueryAllWorkbooksForSiteAsync(string filterExpression, CancellationToken token)
        => QueryAllPagesAsync("workbooks", filterExpression, Workbook.ParseWorkbooks, token);

    public async Task<List<Datasource>> QueryDatasourcesAsync(int pageNumber, string filterExpression, CancellationToken token)
        => Datasource.ParseDatasources(await QueryPageAsync("datasources", pageNumber, filterExpression, token)).ToList();

    public Task<List<Datasource>> QueryAllDatasourcesAsync(CancellationToken token)
        => QueryAllPagesAsync("datasources", null, Datasource.ParseDatasources, token);

    public async Task<List<Flow>> QueryFlowsForSiteAsync(int pageNumber, string filterExpression, CancellationToken token)
        => Flow.ParseFlows(await QueryPageAsync("flows", pageNumber, filterExpression, token), false).ToList();

    public Task<List<Flow>> QueryAllFlowsForSiteAsync(CancellationToken token)
        => QueryAllPagesAsync("flows", null, doc => Flow.ParseFlows(doc, false), token);

    /// <summary>
    /// The filter expression comes escaped ("name:eq:" + escaped value); page 1 is asked for without a page number.
    /// </summary>
    private Task<XDocument> QueryPageAsync(string sitePath, int pageNumber, string filterExpression, CancellationToken token)
    {
        var query = new List<string>();
        if (pageNumber > 1)
            query.Add("pageNumber=" + pageNumber);
        if (!string.IsNullOrEmpty(filterExpression))
            query.Add("filter=" + filterExpression);
        return SendAuthorizedAsync(HttpMethod.Get, query.Count == 0 ? sitePath : sitePath + "?" + string.Join("&", query), token);
    }

    private async Task<List<T>> QueryAllPagesAsync<T>(string sitePath, string filterExpression, Func<XDocument, IEnumerable<T>> parse, CancellationToken token)
    {
        var doc = await QueryPageAsync(sitePath, 1, filterExpression, token);
        var list = parse(doc).ToList();
        var lastPage = Pagination.Parse(doc).LastPageNumber();
        for (var pageNumber = 2; pageNumber <= lastPage; pageNumber++)
            list.AddRange(parse(await QueryPageAsync(sitePath, pageNumber, filterExpression, token)));
        return list;
    }

    /// <summary>
    /// The sign-in stays valid on the connector for other clients, so no sign-out is sent.
    /// </summary>
    public void Dispose()
    {
        httpClient.Dispose();
    }

    private static HttpClient CreateHttpClient(Uri baseAddress)
    {
        var httpClient = new HttpClient(new HttpClientHandler
        {
            ClientCertificateOptions = ClientCertificateOption.Automatic
        })
        {
            BaseAddress = baseAddress,
            Timeout = TimeSpan.FromSeconds(RestApiConstants.DEFAULT_REQUEST_TIMEOUT)
        };
        httpClient.DefaultRequestHeaders.Accept.Clear();
        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
        httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
        {
            NoCache = true,
            NoStore = true
        };
        return httpClient;
    }

    private static string VersionPath(Version apiVersion) => $"{apiVersion.Major}.{apiVersion.Minor}";

    private static async Task<XDocument> SendAsync(HttpClient httpClient, IRequest request, CancellationToken token)
    {
        using var message = request.CreateRequestMessage();
        var response = await httpClient.SendAsync(message, token);
        using var container = new OptionallyDisposable<HttpResponseMessage>(response);
        return await StringResponseHandler.Instance.HandleResponse(container);
    }

    /// <summary>
    /// Site-relative request (".../sites/{siteId}/..."). A token the server no longer accepts is
    /// replaced by one new sign-in, and the request is sent once more.
    /// </summary>
    private async Task<XDocument> SendAuthorizedAsync(HttpMethod method, string sitePath, CancellationToken token)
    {
        try
        {
            return await SendSiteRequestAsync(method, sitePath, token);
        }
        catch (TableauServerRestApiException e) when (e.Code == RestApiConstants.ErrorCodes.UNAUTHORIZED_ACCESS)
        {
            await AuthorizeAsync(true, token);
            return await SendSiteRequestAsync(method, sitePath, token);
        }
    }

    private Task<XDocument> SendSiteRequestAsync(HttpMethod method, string sitePath, CancellationToken token)
    {
        var url = $"{VersionPath(ApiVersion)}/sites/{authData.SiteId}/{sitePath}";
        return SendAsync(httpClient, new Request(method, url, null, new[] { (RestApiConstants.AUTH_HEADER, authData.AuthToken) }), token);
    }

    /// <summary>
    /// Takes the connector's sign-in while it is valid (unless it was just rejected), otherwise
    /// signs in and stores the result on the connector.
    /// </summary>
    private async Task AuthorizeAsync(bool rejected, CancellationToken token)
    {
        if (!rejected)
        {
            var stored = await connector.GetAuthData(true, token);
            if (stored != null && !stored.IsExpired)
            {
                authData = stored;
                return;
            }
        }

        authData = await SignInAsync(token);
        await connector.UpdateState(authData, token);
    }

    private async Task<TableauAuthData> SignInAsync(CancellationToken token)
    {
        var byToken = connector.SignInMethod == TableauSignInMethod.PAT;
        var body = new XDocument(
            new XElement("tsRequest",
                new XElement("credentials",
                    new XAttribute(byToken ? "personalAccessTokenName" : "name", connector.Account ?? string.Empty),
                    new XAttribute(byToken ? "personalAccessTokenSecret" : "password", connector.Password ?? string.Empty),
                    new XElement("site", new XAttribute("contentUrl", connector.SiteID ?? string.Empty)))));

        var request = new Request(HttpMethod.Post, VersionPath(ApiVersion) + "/auth/signin",
            new StringRequestContent(body.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "application/xml"));
        var doc = await SendAsync(httpClient, request, token);
        return TableauAuthData.FromResponse(doc);
    }
}
