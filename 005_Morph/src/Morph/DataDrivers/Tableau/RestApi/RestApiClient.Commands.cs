using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau.RestApi.DTO;
using Morph.DataDrivers.Tableau.RestApi.Exceptions;

namespace Morph.DataDrivers.Tableau.RestApi;

/// <summary>
/// The calls the Tableau command driver makes (TableauServerCommandDriver): extract refresh tasks,
/// workbooks by name, a flow with its parameters, running a task or a flow, and a view as PDF.
/// Each is a site request of the signed-in session, on the REST API's documented endpoints
/// (the Jobs, Tasks and Schedules, Workbooks and Views, and Flow methods).
/// </summary>
public sealed partial class RestApiClient
{
    /// <summary>Extract refresh tasks are listed and run from REST API 2.6 on.</summary>
    private static readonly Version ExtractRefreshApiVersion = new Version(2, 6);

    /// <summary>Flows are queried and run from REST API 3.3 on.</summary>
    private static readonly Version FlowApiVersion = new Version(3, 3);

    /// <summary>
    /// Signs in on the API version given, without asking the server which version it speaks
    /// (no serverinfo request).
    /// </summary>
    public static async Task<RestApiClient> Tests_CreateAuthorizedAsync(TableauDataConnectorBase connector, Version apiVersion, CancellationToken cancellationToken)
    {
        if (connector == null)
            throw new ArgumentNullException(nameof(connector));
        if (apiVersion == null)
            throw new ArgumentNullException(nameof(apiVersion));

        var httpClient = CreateHttpClient(new Uri(NetworkUtil.MakeUriWithSlash(connector.HostAsUri), "/api/"));
        try
        {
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

    /// <summary>
    /// List Extract Refresh Tasks in Site: GET sites/{site}/tasks/extractRefreshes (not paged).
    /// </summary>
    public async Task<List<ExtractRefreshTask>> GetExtractRefreshTasksAsync(CancellationToken token)
    {
        EnsureApiVersion(ExtractRefreshApiVersion);
        var doc = await SendAuthorizedAsync(HttpMethod.Get, "tasks/extractRefreshes", token);
        return doc == null ? new List<ExtractRefreshTask>() : ExtractRefreshTask.ParseExtractRefreshTasks(doc);
    }

    /// <summary>
    /// Run Extract Refresh Task: POST sites/{site}/tasks/extractRefreshes/{task}/runNow with an
    /// empty tsRequest; gives the id of the job the server queued.
    /// </summary>
    public async Task<string> RunExtractRefreshTaskAsync(string taskId, CancellationToken token)
    {
        StringUtil.EnsureNonEmptyStringArgument(taskId, nameof(taskId));
        EnsureApiVersion(ExtractRefreshApiVersion);
        var doc = await SendAuthorizedAsync(HttpMethod.Post, "tasks/extractRefreshes/" + Uri.EscapeDataString(taskId) + "/runNow",
            XmlContent(new XElement("tsRequest")), token);
        return JobId(doc);
    }

    /// <summary>
    /// The site's workbooks of this exact name: filtered on the server (name:eq:) when the name
    /// can stand in a filter, otherwise all workbooks, compared here.
    /// </summary>
    public async Task<List<Workbook>> QueryWorkbooksByNameAsync(string workbookName, CancellationToken token)
    {
        StringUtil.EnsureNonEmptyStringArgument(workbookName, nameof(workbookName));
        if (RestApiHelpers.TryEscapeFilterValue(workbookName, out var escapedName))
            return await QueryAllWorkbooksForSiteAsync("name:eq:" + escapedName, token);
        return (await QueryAllWorkbooksForSiteAsync(null, token)).Where(w => w.Name == workbookName).ToList();
    }

    /// <summary>
    /// Query Flow: GET sites/{site}/flows/{flow}, with the flow's parameters; null when the server
    /// answers that the flow is not found.
    /// </summary>
    public async Task<Flow?> QueryFlowAsync(string flowId, CancellationToken token)
    {
        StringUtil.EnsureNonEmptyStringArgument(flowId, nameof(flowId));
        EnsureApiVersion(FlowApiVersion);
        try
        {
            var doc = await SendAuthorizedAsync(HttpMethod.Get, "flows/" + Uri.EscapeDataString(flowId), token);
            return Flow.ParseFlow(doc, true);
        }
        catch (TableauServerRestApiException e) when (e.Code == RestApiConstants.ErrorCodes.FLOW_NOT_FOUND)
        {
            return null;
        }
    }

    /// <summary>
    /// Run Flow Now: POST sites/{site}/flows/{flow}/run with an empty tsRequest (the flow's own
    /// parameter values); gives the job id.
    /// </summary>
    public async Task<string> RunFlowNowAsync(string flowId, CancellationToken token)
    {
        StringUtil.EnsureNonEmptyStringArgument(flowId, nameof(flowId));
        EnsureApiVersion(FlowApiVersion);
        var doc = await SendAuthorizedAsync(HttpMethod.Post, "flows/" + Uri.EscapeDataString(flowId) + "/run",
            XmlContent(new XElement("tsRequest")), token);
        return JobId(doc);
    }

    /// <summary>
    /// Run Flow Now with parameter overrides: the request's flowRunSpec lists one
    /// flowParameterSpec (parameterId, overrideValue) a parameter; gives the job id.
    /// </summary>
    public async Task<string> RunFlowNowWithParametersAsync(string flowId, (string FlowId, string Value)[] parameters, CancellationToken token)
    {
        StringUtil.EnsureNonEmptyStringArgument(flowId, nameof(flowId));
        if (parameters == null)
            throw new ArgumentNullException(nameof(parameters));
        EnsureApiVersion(FlowApiVersion);
        var body = new XElement("tsRequest",
            new XElement("flowRunSpec",
                new XAttribute("flowId", flowId),
                new XElement("flowParameterSpecs",
                    parameters.Select(p => new XElement("flowParameterSpec",
                        new XAttribute("parameterId", p.FlowId),
                        new XAttribute("overrideValue", p.Value ?? string.Empty))))));
        var doc = await SendAuthorizedAsync(HttpMethod.Post, "flows/" + Uri.EscapeDataString(flowId) + "/run", XmlContent(body), token);
        return JobId(doc);
    }

    /// <summary>
    /// Query View PDF: GET sites/{site}/views/{view}/pdf?type={page size}&amp;orientation={orientation}
    /// and one vf_ filter a pair (given escaped). The caller disposes the stream, which holds the
    /// response.
    /// </summary>
    public Task<Stream> QueryViewPdf(string viewId, PageOrientation orientation, PageSize pageType, (string Name, string Value)[] filters, CancellationToken token)
    {
        StringUtil.EnsureNonEmptyStringArgument(viewId, nameof(viewId));
        var query = new List<string> { "type=" + pageType.ToString(), "orientation=" + orientation.ToString() };
        if (filters != null)
            query.AddRange(filters.Select(f => f.Name + "=" + f.Value));
        return SendAuthorizedForStreamAsync("views/" + Uri.EscapeDataString(viewId) + "/pdf?" + string.Join("&", query), token);
    }

    private void EnsureApiVersion(Version required)
    {
        if (ApiVersion < required)
            throw new MethodNotSupportedException("@{res:MethodNotSupportedArg}", required);
    }

    private static IRequestContent XmlContent(XElement body)
        => new StringRequestContent(body.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "application/xml");

    /// <summary>The id of the job element of a reply (null when the reply names none).</summary>
    private static string JobId(XDocument doc)
    {
        if (doc?.Root == null)
            return null;
        var ns = doc.Root.GetDefaultNamespace();
        return doc.Descendants(ns + "job").Select(j => j.Attribute("id")?.Value).FirstOrDefault();
    }

    /// <summary>
    /// A site request with a body; a token the server no longer accepts is replaced by one new
    /// sign-in, and the request is sent once more.
    /// </summary>
    private async Task<XDocument> SendAuthorizedAsync(HttpMethod method, string sitePath, IRequestContent content, CancellationToken token)
    {
        try
        {
            return await SendAsync(httpClient, SiteRequest(method, sitePath, content), token);
        }
        catch (TableauServerRestApiException e) when (e.Code == RestApiConstants.ErrorCodes.UNAUTHORIZED_ACCESS)
        {
            await AuthorizeAsync(true, token);
            return await SendAsync(httpClient, SiteRequest(method, sitePath, content), token);
        }
    }

    private async Task<Stream> SendAuthorizedForStreamAsync(string sitePath, CancellationToken token)
    {
        try
        {
            return await SendForStreamAsync(sitePath, token);
        }
        catch (TableauServerRestApiException e) when (e.Code == RestApiConstants.ErrorCodes.UNAUTHORIZED_ACCESS)
        {
            await AuthorizeAsync(true, token);
            return await SendForStreamAsync(sitePath, token);
        }
    }

    /// <summary>
    /// Reads the reply's headers only; a success gives its content as a stream, an error reply is
    /// thrown as the server's error.
    /// </summary>
    private async Task<Stream> SendForStreamAsync(string sitePath, CancellationToken token)
    {
        using var message = SiteRequest(HttpMethod.Get, sitePath, null).CreateRequestMessage();
        var response = await httpClient.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token);
        using var container = new OptionallyDisposable<HttpResponseMessage>(response);
        if (!response.IsSuccessStatusCode)
            await StringResponseHandler.Instance.HandleResponse(container);
        return await StreamResponseHandler.Instance.HandleResponse(container);
    }

    private Request SiteRequest(HttpMethod method, string sitePath, IRequestContent content)
        => new Request(method, $"{VersionPath(ApiVersion)}/sites/{authData.SiteId}/{sitePath}", content, new[] { (RestApiConstants.AUTH_HEADER, authData.AuthToken) });
}
