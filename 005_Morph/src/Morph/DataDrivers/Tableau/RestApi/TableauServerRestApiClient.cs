/*
 * Wraps the Tableau Server REST API over one HttpClient whose base address is the server host plus
 * "api/", so each endpoint method passes a relative url that starts with an API version, either a
 * fixed one such as "2.0" or the caller's Major.Minor. Every request goes through the private
 * InvokeAsync, which adds the auth-token header when one is given and turns an HttpClient timeout
 * into TimeoutException. The InvokeAndParseAsync and InvokeAsync wrappers then raise an exception
 * for a non-success status and hand the XML body to the DTO Parse methods. The query and action
 * methods need the AuthData from a sign-in, whose SiteId and AuthToken go into each url and
 * header. List endpoints go through QueryPaginatedItemsAsync, and data sources are published by
 * opening an upload session, appending file chunks to it, then posting the publish request with
 * that session's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau.RestApi.DTO;
using Morph.DataDrivers.Tableau.RestApi.Exceptions;
using Project = Morph.DataDrivers.Tableau.RestApi.DTO.Project;

// Helpful materials:
// https://onlinehelp.tableau.com/current/api/rest_api/en-us/REST/rest_api.htm
// https://help.tableau.com/current/api/rest_api/de-de/REST/rest_api_ref.htm

namespace Morph.DataDrivers.Tableau.RestApi
{
    /// <summary>
    /// Holds only the HttpClient; every method builds its request from its arguments, so the
    /// AuthData and API version must be passed on each call.
    /// </summary>
    public class TableauServerRestApiClient
    {
        /// <summary>
        /// Created once per instance with the base address and timeout; all requests share its
        /// default Accept and Cache-Control headers.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// The connector's Host must be an absolute URI; new Uri throws UriFormatException when it
        /// is relative or malformed.
        /// </summary>
        public TableauServerRestApiClient(TableauDataConnectorBase connector, int requestTimeoutInSeconds)
            : this(new Uri(connector.Host, UriKind.Absolute), requestTimeoutInSeconds)
        {
        }

        public TableauServerRestApiClient(Uri host, int requestTimeoutInSeconds)
        {
            host = NetworkUtil.MakeUriWithSlash(host);
            var baseAddress = new Uri(host, "api/");
            _httpClient = CreateHttpClient(baseAddress, requestTimeoutInSeconds);
        }

        /// <summary>
        /// Builds a client whose relative request urls resolve under baseAddress, with the Accept
        /// and no-cache headers sent on every request and one timeout for each whole request.
        /// </summary>
        public static HttpClient CreateHttpClient(Uri baseAddress, int timeoutInSeconds)
        {
            if (baseAddress == null)
                throw new ArgumentNullException(nameof(baseAddress));
            if (!baseAddress.AbsoluteUri.EndsWith("/"))
                baseAddress = new Uri(baseAddress.AbsoluteUri + "/");

            var httpClient = new HttpClient(new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Automatic
            })
            {
                BaseAddress = baseAddress,
            };
            // Clearing first makes the media type from NetworkUtil the only accepted one.
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(NetworkUtil.MediaTypeOctetStream));
            // NoCache and NoStore ask caches between client and server neither to serve stored
            // responses nor to keep them, so each query reflects the server's current state.
            httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue
            {
                NoCache = true,
                NoStore = true
            };
            // HttpClient.Timeout must be positive, so a timeoutInSeconds of zero or less makes
            // this setter throw ArgumentOutOfRangeException; when the timeout elapses the send
            // fails with TaskCanceledException, which InvokeAsync maps to TimeoutException.
            httpClient.Timeout = TimeSpan.FromSeconds(timeoutInSeconds);
            return httpClient;
        }

        #region Http Methods
        /// <summary>
        /// An empty collection leaves url unchanged; otherwise each pair's ToString is joined with
        /// "&amp;" after a single "?", in the order the pairs were added.
        /// </summary>
        private string AppendQueryString(string url, KeyValuePairCollection queryParameters)
        {
            if (queryParameters.Count > 0)
                url = url + "?" + string.Join("&", Array.ConvertAll(queryParameters.ToArray(), pair => pair.ToString()));
            return url;
        }

        /// <summary>
        /// Reads the whole body as a string before parsing; XDocument.Parse throws XmlException for
        /// an empty or non-XML body, so this is only called on success responses.
        /// </summary>
        private async Task<XDocument> GetResponseContentAsXmlAsync(HttpResponseMessage response)
        {
            var content = await response.Content.ReadAsStringAsync();
            return XDocument.Parse(content);
        }

        /// <summary>
        /// Returns rather than throws the exception, so callers write throw await at their own call
        /// site. A body that parses as XML and then as an Error yields
        /// TableauServerRestApiException carrying that error; an empty, non-XML or unrecognised
        /// body falls through to a plain Exception.
        /// </summary>
        private async Task<Exception> GetHttpResponseExceptionAsync(HttpResponseMessage response)
        {
            Exception exception = null;

            var errorContent = await response.Content.ReadAsStringAsync();
            Error error;

            // Trying to extract error information from response content as XML.
            if (!string.IsNullOrEmpty(errorContent) &&
                XmlUtil.TryParse(errorContent, out XDocument doc) &&
                Error.TryParse(doc, out error))
            {
                exception = new TableauServerRestApiException(error);
            }

            if (exception != null)
                return exception;

            // Alternatively create an exception with HTTP code and reason text.
            var statusText = !string.IsNullOrEmpty(response.ReasonPhrase) ? response.ReasonPhrase : response.StatusCode.ToString();
            // Example: a 503 response with reason phrase "Service Unavailable" and no parseable
            // error body gives "HTTP error 503: Service Unavailable."; without a reason phrase the
            // status enum name, here ServiceUnavailable, is used.
            return new Exception($"HTTP error {(int)response.StatusCode}: {statusText}.");
        }

        /// <summary>
        /// Sends one request and returns the undisposed response without checking its status; the
        /// caller must check it and dispose the response. The url is relative to the base address,
        /// and a null authToken, as in sign-in and version probing, sends no auth header.
        /// </summary>
        private async Task<HttpResponseMessage> InvokeAsync(string url, HttpMethod httpMethod, string authToken, (string Name, string Value)[] requestHeaders, HttpContent content, CancellationToken token)
        {
            try
            {
                // Checking before the request is built stops an already cancelled call without any
                // network traffic.
                token.ThrowIfCancellationRequested();
                var request = new HttpRequestMessage(httpMethod, url);
                if (authToken != null)
                    request.Headers.Add(NetworkUtil.Headers.AuthToken, authToken);
                // HttpRequestHeaders.Add throws InvalidOperationException for content header names
                // such as Content-Type, so these must be request headers; content headers belong
                // on the HttpContent.
                if (requestHeaders != null && requestHeaders.Length != 0)
                    Array.ForEach(requestHeaders, h => request.Headers.Add(h.Name, h.Value));
                if (content != null)
                    request.Content = content;
                // The token lets a caller's cancellation abort the send; that cancellation leaves
                // unchanged, because the filter below only catches when the token was not
                // cancelled.
                return await _httpClient.SendAsync(request, token);
            }
            catch (TaskCanceledException) when (!token.IsCancellationRequested)
            {
                // Without a cancellation request, TaskCanceledException means reaching the timeout of HttpClient configured in CreateHttpClient().
                throw new TimeoutException("Tableau Server is not responding.");
            }
        }

        /// <summary>
        /// Overload for requests with no extra headers and no body, used by the GET queries and the
        /// bodiless upload-session POST.
        /// </summary>
        private async Task<XDocument> InvokeAndParseAsync(HttpMethod httpMethod, string url, string authToken, CancellationToken token)
        {
            return await InvokeAndParseAsync(httpMethod, url, authToken, null, null, token);
        }

        /// <summary>
        /// Any non-success status throws the exception built from the error body; otherwise the
        /// body is returned parsed as XML, and the response is disposed once it has been read.
        /// </summary>
        private async Task<XDocument> InvokeAndParseAsync(HttpMethod httpMethod, string url, string authToken, (string Name, string Value)[] requestHeaders, HttpContent content, CancellationToken token)
        {
            using (var response = await InvokeAsync(url, httpMethod, authToken, requestHeaders, content, token))
            {
                if (!response.IsSuccessStatusCode)
                    throw await GetHttpResponseExceptionAsync(response);

                return await GetResponseContentAsXmlAsync(response);
            }
        }

        /// <summary>
        /// Overload with no extra headers and no body for calls where only success matters, such as
        /// sign-out.
        /// </summary>
        private async Task InvokeAsync(HttpMethod httpMethod, string url, string authToken, CancellationToken token)
        {
            await InvokeAsync(httpMethod, url, authToken, null, null, token);
        }

        /// <summary>
        /// Same status handling as InvokeAndParseAsync, but the success body is never read.
        /// </summary>
        private async Task InvokeAsync(HttpMethod httpMethod, string url, string authToken, (string Name, string Value)[] requestHeaders, HttpContent content, CancellationToken token)
        {
            using (var response = await InvokeAsync(url, httpMethod, authToken, requestHeaders, content, token))
            {
                if (!response.IsSuccessStatusCode)
                    throw await GetHttpResponseExceptionAsync(response);
            }
        }

        /// <summary>
        /// invokeChunkRequest receives a 1-based page number and returns that page's XML with the
        /// items parsed from it; only page 1's XML is used to read the pagination, later pages
        /// contribute only their items.
        /// </summary>
        private async Task<List<T>> QueryPaginatedItemsAsync<T>(Func<int, Task<Tuple<XDocument, IEnumerable<T>>>> invokeChunkRequest, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            var list = new List<T>();
            // Page 1 is requested with number 1, which the page queries turn into a url with no
            // pageNumber parameter.
            var response = await invokeChunkRequest(1);
            var pagination = Pagination.Parse(response.Item1);
            list.AddRange(response.Item2);

            // When everything fits on one page, as with TotalAvailable 80 and PageSize 100, only
            // page 1 is requested; otherwise pages 2 through Pagination.LastPageNumber are fetched
            // one after another and appended in page order.
            if (pagination.TotalAvailable > pagination.PageSize)
            {
                for (var pageNumber = 2; pageNumber <= pagination.LastPageNumber(); pageNumber++)
                {
                    // Cancellation is checked before each further page, and the exception leaves
                    // the method, so no partial list is returned.
                    token.ThrowIfCancellationRequested();
                    response = await invokeChunkRequest(pageNumber);
                    list.AddRange(response.Item2);
                }
            }

            return list;
        }
        #endregion

        /// <summary>
        /// Version 2.3 or lower is rejected before any request; only Major and Minor go into the
        /// url, so version 3.10 requests "3.10/serverinfo" under the api base.
        /// </summary>
        public async Task<ServerInfo> ServerInfoAsync(Version currentApiVersion, CancellationToken token)
        {
            if (currentApiVersion < new Version(2, 4))
                throw new NotSupportedException($"Inapplicable Current API version {currentApiVersion}.");

            string url = string.Format("{0}.{1}/serverinfo", currentApiVersion.Major, currentApiVersion.Minor);
            var doc = await InvokeAndParseAsync(HttpMethod.Get, url, null, token);
            return ServerInfo.Parse(doc);
        }

        #region Authentication
        /// <summary>
        /// Builds and sends the sign-in POST without checking its status; the caller owns the
        /// returned response and decides how a failure is reported. An empty site name passes, as
        /// only null is rejected, and becomes the contentUrl attribute of the site element.
        /// </summary>
        private async Task<HttpResponseMessage> SignInAsync(Version currentApiVersion, string username, string password, string siteName, TableauSignInMethod signInMethod, CancellationToken token)
        {
            if (currentApiVersion == null)
                throw new ArgumentException(nameof(currentApiVersion));
            if (string.IsNullOrWhiteSpace(username))
                throw new ArgumentException(nameof(username));
            if (string.IsNullOrWhiteSpace(password))
                throw new ArgumentException(nameof(password));
            if (siteName == null)
                throw new ArgumentNullException(nameof(siteName));

            var url = string.Format("{0}.{1}/auth/signin", currentApiVersion.Major, currentApiVersion.Minor);
            // The same two attributes carry either a user name and password or, for any other
            // sign-in method, a token name and its secret, taken from username and password
            // respectively.
            var xml = new XDocument(
                new XElement(NetworkUtil.Xml.Tsr,
                    new XElement(NetworkUtil.Xml.TsrCredentials,
                        new XAttribute(signInMethod == TableauSignInMethod.UsernamePassword ? "name" : "token", username),
                        new XAttribute(signInMethod == TableauSignInMethod.UsernamePassword ? "password" : "secret", password),
                        new XElement(NetworkUtil.Xml.TsrSite, new XAttribute("contentUrl", siteName))
                    )
                )
            );
            // The body is UTF-8 with the NetworkUtil media type; no auth token is attached because
            // the token only comes from this response.
            var content = new StringContent(xml.ToString(), Encoding.UTF8, NetworkUtil.MediaTypeOctetStream);
            return await InvokeAsync(url, HttpMethod.Post, null, null, content, token);
        }

        /// <summary>
        /// Parses a successful sign-in body into AuthData, which supplies the SiteId and AuthToken
        /// the other methods need.
        /// </summary>
        private async Task<AuthData> ParseSignInResponseAsync(HttpResponseMessage response)
        {
            var doc = await GetResponseContentAsXmlAsync(response);
            return AuthData.Parse(doc);
        }

        /// <summary>
        /// Always signs in under API version 2.0, so it works before any version is resolved; a
        /// non-success status raises the exception built from the error body.
        /// </summary>
        public async Task<AuthData> SignInAsync(string username, string password, string siteName, TableauSignInMethod signInMethod, CancellationToken token)
        {
            // The throw expression inside the conditional lets a failed sign-in throw while the
            // using statement still disposes the response.
            using (var response = await SignInAsync(new Version(2, 0), username, password, siteName, signInMethod, token))
                return response.IsSuccessStatusCode
                    ? await ParseSignInResponseAsync(response)
                    : throw await GetHttpResponseExceptionAsync(response);
        }

        /// <summary>
        /// Returns null, not an exception, when the given version has no sign-in endpoint at all;
        /// any other failure throws.
        /// </summary>
        public async Task<AuthData?> SignInWithApiVersionCheckAsync(Version currentApiVersion, string username, string password, string siteName, TableauSignInMethod signInMethod, CancellationToken token)
        {
            using var response = await SignInAsync(currentApiVersion, username, password, siteName, signInMethod, token);
            if (response.IsSuccessStatusCode)
                return await ParseSignInResponseAsync(response);

            // On 404 the 2.0 sign-in below throws for wrong credentials, so the caller sees that
            // error instead of null; when it succeeds, its AuthData is not returned and null tells
            // the caller the version is unusable.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // Wholly the specified API version is invalid, because authentication endpoint is not found.
                // Not a single authentication related endpoint exists under that version.
                // Not to be confused with sign in failure, when the username or password has incorrect values.
                await SignInAsync(username, password, siteName, signInMethod, token);
                // Reaching such point means the current API version is invalid.
                return null;
            }

            throw await GetHttpResponseExceptionAsync(response);
        }

        /// <summary>
        /// Posts to the 2.0 sign-out path with the token in the auth header; a blank token is
        /// rejected before any request, and a non-success status throws.
        /// </summary>
        public async Task SignOutAsync(string authToken, CancellationToken token)
        {
            if (string.IsNullOrWhiteSpace(authToken))
                throw new ArgumentException(nameof(authToken));

            token.ThrowIfCancellationRequested();
            var headers = new HttpRequestMessage();
            headers.Headers.Add(NetworkUtil.Headers.AuthToken, authToken);
            await InvokeAsync(HttpMethod.Post, "2.0/auth/signout", authToken, token);
        }

        /// <summary>
        /// Tries the 2.4 serverinfo endpoint first and reads the version from its body; only a 404
        /// there starts probing older versions, and any other failure throws the error built from
        /// the response.
        /// </summary>
        public async Task<Version> ResolveApiVersionAsync(CancellationToken token)
        {
            using var response = await InvokeAsync("2.4/serverinfo", HttpMethod.Get, null, null, null, token);
            if (response.IsSuccessStatusCode)
            {
                var doc = await GetResponseContentAsXmlAsync(response);
                // Descendants searches the whole tree, but names must carry the root's default
                // namespace to match elements declared under it.
                var xsd = doc.Root.GetDefaultNamespace();
                // The version is taken from the first "restApiVersion" element in the response's
                // default namespace, and it must parse as a Version.
                return Version.Parse(doc.Descendants(xsd + "restApiVersion").First().Value);
            }

            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // Very old servers don't support the serverinfo endpoint.
                // Attempt to identify their actual API version at the least.
                Version apiVersion = null;
                // Probed in ascending order: each version that does not answer 404 becomes the
                // candidate, and the first 404 ends the probing.
                var apiVersions = new Version[] { new Version(2, 0), new Version(2, 1), new Version(2, 2), new Version(2, 3) };
                for (var i = 0; i < apiVersions.Length; i++)
                {
                    var currentVersion = apiVersions[i];
                    // The version string plus the NetworkUtil.Postfix.CompatVersion suffix is used
                    // as the relative url of an unauthenticated POST with no body.
                    var compatHeader = currentVersion.ToString() + NetworkUtil.Postfix.CompatVersion;
                    // The probe responses are never read; only their status codes are
                    // checked.
                    using (var versionResponse = await InvokeAsync(compatHeader, HttpMethod.Post, null, null, null, token))
                    {
                        // Only 404 counts as unsupported, so any other status, an error included,
                        // keeps the version. Example: 2.0 and 2.1 answer 400 and 2.2 answers 404,
                        // so 2.1 is returned; if 2.0 already answers 404, apiVersion stays null
                        // and the method throws.
                        if (versionResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
                            break;
                    }

                    apiVersion = currentVersion;
                }

                if (apiVersion != null)
                    return apiVersion;

                // 404 error for every probed version tells the server is not compatible or not Tableau.
                throw new Exception("Old non-compatibile Tableau Server or invalid server address specified.");
            }

            throw await GetHttpResponseExceptionAsync(response);
        }
        #endregion

        #region Projects
        /// <summary>
        /// Fetches one page of projects under API version 2.0 without a filter; a pageNumber of 1
        /// or less sends no pageNumber parameter.
        /// </summary>
        public async Task<List<Project>> QueryProjectsAsync(AuthData authData, int pageNumber, CancellationToken token)
        {
            var doc = await QueryProjectsPageAsync(new Version(2, 0), authData, pageNumber, null, token);
            return Project.ParseProjects(doc).ToList();
        }

        /// <summary>
        /// Shared by the project queries: a non-empty filter needs version 2.7 or later, while an
        /// unfiltered request passes with any version. Example: version 2.5 with a filter throws
        /// MethodNotSupportedException before any request, and version 2.5 without one requests
        /// "2.5/sites/{SiteId}/projects".
        /// </summary>
        private async Task<XDocument> QueryProjectsPageAsync(Version currentApiVersion, AuthData authData, int pageNumber, string filterExpression, CancellationToken token)
        {
            if (currentApiVersion < new Version(2, 7) && !string.IsNullOrEmpty(filterExpression))
                throw new MethodNotSupportedException("@{res:MethodNotSupportedArg}", new Version(2, 7));

            var url = string.Format("{0}.{1}/sites/{2}/projects", currentApiVersion.Major, currentApiVersion.Minor, authData.SiteId);
            var queryParameters = new KeyValuePairCollection();
            if (pageNumber > 1)
                queryParameters.Add("pageNumber", pageNumber.ToString());
            if (!string.IsNullOrEmpty(filterExpression))
                queryParameters.Add("filter", filterExpression);
            url = AppendQueryString(url, queryParameters);
            return await InvokeAndParseAsync(HttpMethod.Get, url, authData.AuthToken, token);
        }

        /// <summary>
        /// Collects every project page under version 2.0; the lambda hands the paging helper each
        /// page's XML together with its parsed projects.
        /// </summary>
        public async Task<List<Project>> QueryAllProjectsAsync(AuthData authData, CancellationToken token)
        {
            return await QueryPaginatedItemsAsync(async (pn) =>
            {
                var doc = await QueryProjectsPageAsync(new Version(2, 0), authData, pn, null, token);
                return new Tuple<XDocument, IEnumerable<Project>>(doc, Project.ParseProjects(doc));
            }, token);
        }

        /// <summary>
        /// The filter is checked as non-empty first, so this overload always sends a filter and
        /// always meets the 2.7 check in QueryProjectsPageAsync.
        /// </summary>
        public async Task<List<Project>> QueryProjectsAsync(Version currentApiVersion, AuthData authData, int pageNumber, string filterExpression, CancellationToken token)
        {
            StringUtil.EnsureNonEmptyStringArgument(filterExpression, "filterExpression");

            var doc = await QueryProjectsPageAsync(currentApiVersion, authData, pageNumber, filterExpression, token);
            return Project.ParseProjects(doc).ToList();
        }

        /// <summary>
        /// Validates the name, posts a project element inside the request root, and parses the
        /// created project from the project child of the response root.
        /// </summary>
        public async Task<Project> CreateProjectAsync(AuthData authData, string projectName, string projectDescription, CancellationToken token)
        {
            if (string.IsNullOrWhiteSpace(projectName))
                throw new ArgumentException(nameof(projectName));

            // XAttribute rejects a null value, so a null description becomes empty and the
            // attribute is always sent.
            if (projectDescription == null)
                projectDescription = string.Empty;

            // Like the plain sign-in that gives the auth data, this path is under API version 2.0.
            var url = $"2.0/sites/{authData.SiteId}/projects";
            var xml = new XDocument(
                new XElement(NetworkUtil.Xml.Tsr,
                    new XElement(NetworkUtil.Xml.TsrProject,
                        new XAttribute("name", projectName),
                        new XAttribute("description", projectDescription)
                    )
                )
            );
            var content = new StringContent(xml.ToString(), Encoding.UTF8, NetworkUtil.MediaTypeOctetStream);
            var doc = await InvokeAndParseAsync(HttpMethod.Post, url, authData.AuthToken, null, content, token);
            // Element lookup needs namespace-qualified names, so the namespace is read from the
            // response root instead of being fixed here.
            var tsrxsd = doc.Root.GetDefaultNamespace();
            return Project.ParseProject(doc.Root.Element(tsrxsd + "project"), tsrxsd);
        }
        #endregion

        #region Data Sources
        /// <summary>
        /// Unlike the filtered project overload, the filter is not checked here, so a null or empty
        /// filter gives an unfiltered page under any version.
        /// </summary>
        public async Task<List<Datasource>> QueryDatasourcesAsync(Version currentApiVersion, AuthData authData, int pageNumber, string filterExpression, CancellationToken token)
        {
            var doc = await QueryDatasourcesPageAsync(currentApiVersion, authData, pageNumber, filterExpression, token);
            return Datasource.ParseDatasources(doc).ToList();
        }

        /// <summary>
        /// Collects every data source page under version 2.0 without a filter.
        /// </summary>
        public async Task<List<Datasource>> QueryAllDatasourcesAsync(AuthData authData, CancellationToken token)
        {
            return await QueryPaginatedItemsAsync(async (pn) =>
            {
                var doc = await QueryDatasourcesPageAsync(new Version(2, 0), authData, pn, null, token);
                return new Tuple<XDocument, IEnumerable<Datasource>>(doc, Datasource.ParseDatasources(doc));
            }, token);
        }

        /// <summary>
        /// A non-empty filter needs version 2.4 or later; the url and pageNumber handling match the
        /// project page query.
        /// </summary>
        private async Task<XDocument> QueryDatasourcesPageAsync(Version currentApiVersion, AuthData authData, int pageNumber, string filterExpression, CancellationToken token)
        {
            if (currentApiVersion < new Version(2, 4) && !string.IsNullOrEmpty(filterExpression))
                throw new MethodNotSupportedException("@{res:MethodNotSupportedArg}", new Version(2, 4));

            var url = string.Format("{0}.{1}/sites/{2}/datasources", currentApiVersion.Major, currentApiVersion.Minor, authData.SiteId);
            var queryParameters = new KeyValuePairCollection();
            if (pageNumber > 1)
                queryParameters.Add("pageNumber", pageNumber.ToString());
            if (!string.IsNullOrEmpty(filterExpression))
                queryParameters.Add("filter", filterExpression);
            url = AppendQueryString(url, queryParameters);
            return await InvokeAndParseAsync(HttpMethod.Get, url, authData.AuthToken, token);
        }

        /// <summary>
        /// Publishes from an upload session: fileUpload.UploadSessionId goes into the url, so it
        /// must name the session filled by AppendToFileUploadAsync; the result is parsed from the
        /// datasource child of the response root.
        /// </summary>
        public async Task<Datasource> PublishDataSourceAsync(AuthData authData, FileUpload fileUpload, string projectId, string datasourceName, string datasourceFileType, string datasourceDescription, bool overwrite, bool append, CancellationToken token)
        {
            StringUtil.EnsureNonEmptyStringArgument(projectId, "projectId");
            StringUtil.EnsureNonEmptyStringArgument(datasourceName, "datasourceName");
            // The description becomes an XML attribute, which rejects null, so here null throws
            // instead of being turned into an empty string as in CreateProjectAsync.
            if (datasourceDescription == null)
                throw new ArgumentNullException(nameof(datasourceDescription));

            // Cancellation is checked once after the first argument checks; the request later also
            // receives the token.
            token.ThrowIfCancellationRequested();
            var validDatasourceFiles = new string[] { "tde", "tds", "tdsx", "hyper" };

            // The file type must match one of the four entries per HelperUtil.IsOneOf; a failing
            // type throws before any request.
            if (!HelperUtil.IsOneOf(datasourceFileType, validDatasourceFiles))
                throw new ArgumentException("Cannot determine proper datasource file type. Neither invalid or empty. Valid options are:\n" + string.Join("\n", validDatasourceFiles.ToArray()), "datasourceFileType");

            // HTTP POST http://server/api/api-version/sites/site-id/datasources?datasourceType=file-type&overwrite=true_or_false
            // Warning: If the datasourceType value does not match the type of data source you are publishing, the server will return a 500 error.
            if (overwrite && append)
                throw new ArgumentException("Either chose to overwrite or to append.");

            // bool formats as "True" or "False", so overwrite true and append false give
            // "&overwrite=True&append=False"; the session id and file type are inserted as given.
            var url = "2.0/sites/" + authData.SiteId + "/datasources?uploadSessionId=" + fileUpload.UploadSessionId + "&datasourceType=" + datasourceFileType + string.Format("&overwrite={0}", overwrite) + string.Format("&append={0}", append);
            // The "N" format gives 32 hexadecimal digits without hyphens, a new boundary for each
            // request.
            var boundary = Guid.NewGuid().ToString("N");
            var mimePart = new StringContent(new XElement(NetworkUtil.Xml.Tsr,
                new XElement(NetworkUtil.Xml.TsrDatasource,
                    new XAttribute("name", datasourceName),
                    new XAttribute("description", datasourceDescription),
                    new XElement(NetworkUtil.Xml.TsrProject, new XAttribute("id", projectId))
                    )
                ).ToString(), Encoding.UTF8, NetworkUtil.MediaTypeOctetStream);
            // The Content-Disposition names this part request_payload; setting ContentType
            // afterwards replaces the media type the StringContent constructor set.
            mimePart.Headers.TryAddWithoutValidation("Content-Disposition", "form-data; name=\"request_payload\"");
            mimePart.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/xml");

            // The body is multipart/mixed with that single XML part; the using statement disposes
            // the content and its part after the response has been read.
            using (var mimeRequestContent = new MultipartContent("mixed", boundary))
            {
                mimeRequestContent.Add(mimePart);
                var doc = await InvokeAndParseAsync(HttpMethod.Post, url, authData.AuthToken, null, mimeRequestContent, token);
                var tsxsd = doc.Root.GetDefaultNamespace();
                return Datasource.ParseDatasource(doc.Root.Element(tsxsd + "datasource"), tsxsd);
            }
        }
        #endregion

        #region Workbooks
        /// <summary>
        /// Reads one workbook by id under the caller's Major.Minor version; a null version or blank
        /// id throws before any request.
        /// </summary>
        public async Task<Workbook> GetWorkbookAsync(Version currentApiVersion, AuthData authData, string workbookId, CancellationToken token)
        {
            if (currentApiVersion == null)
                throw new ArgumentNullException(nameof(currentApiVersion));
            if (string.IsNullOrWhiteSpace(workbookId))
                throw new ArgumentException("Cannot determine proper workbook identifier. Neither invalid or empty.");
            var url = string.Format("{0}.{1}/sites/{2}/workbooks/{3}", currentApiVersion.Major, currentApiVersion.Minor, authData.SiteId, workbookId);
            var doc = await InvokeAndParseAsync(HttpMethod.Get, url, authData.AuthToken, token);
            return Workbook.ParseWorkbook(doc);
        }

        /// <summary>
        /// Needs version 2.3 or later and fetches a single page.
        /// </summary>
        public async Task<List<Workbook>> QueryWorkbooksForSiteAsync(Version currentApiVersion, AuthData authData, int pageNumber, CancellationToken token)
        {
            if (currentApiVersion < new Version(2, 3))
                throw new MethodNotSupportedException("@{res:MethodNotSupportedArg}", new Version(2, 3));

            var doc = await QueryWorkbooksPageAsync(currentApiVersion, authData, pageNumber, token);
            return Workbook.ParseWorkbooks(doc).ToList();
        }

        /// <summary>
        /// Collects every workbook page; QueryWorkbooksPageAsync builds the url from the given
        /// version without checking it.
        /// </summary>
        public async Task<List<Workbook>> QueryAllWorkbooksForSiteAsync(Version currentApiVersion, AuthData authData, CancellationToken token)
        {
            return await QueryPaginatedItemsAsync(async (pn) =>
            {
                var doc = await QueryWorkbooksPageAsync(currentApiVersion, authData, pn, token);
                return new Tuple<XDocument, IEnumerable<Workbook>>(doc, Workbook.ParseWorkbooks(doc));
            }, token);
        }

        /// <summary>
        /// Returns the raw XML of one workbook page; a pageNumber of 1 or less sends no parameter.
        /// </summary>
        private async Task<XDocument> QueryWorkbooksPageAsync(Version currentApiVersion, AuthData authData, int pageNumber, CancellationToken token)
        {
            var url = string.Format("{0}.{1}/sites/{2}/workbooks", currentApiVersion.Major, currentApiVersion.Minor, authData.SiteId);
            var queryParameters = new KeyValuePairCollection();
            if (pageNumber > 1)
                queryParameters.Add("pageNumber", pageNumber.ToString());
            url = AppendQueryString(url, queryParameters);
            return await InvokeAndParseAsync(HttpMethod.Get, url, authData.AuthToken, token);
        }
        #endregion

        #region Views
        /// <summary>
        /// Collects every view page of the site under the caller's version through the shared
        /// paging helper.
        /// </summary>
        public async Task<List<View>> QueryAllViewsForSiteAsync(Version currentApiVersion, AuthData authData, CancellationToken token)
        {
            return await QueryPaginatedItemsAsync(async (pn) =>
            {
                var doc = await QueryViewsForSiteAsync(currentApiVersion, authData, pn, token);
                return new Tuple<XDocument, IEnumerable<View>>(doc, View.ParseViews(doc));
            }, token);
        }

        /// <summary>
        /// Returns the raw XML of one view page, with the same pageNumber rule as the other page
        /// queries.
        /// </summary>
        private async Task<XDocument> QueryViewsForSiteAsync(Version currentApiVersion, AuthData authData, int pageNumber, CancellationToken token)
        {
            var url = string.Format("{0}.{1}/sites/{2}/views", currentApiVersion.Major, currentApiVersion.Minor, authData.SiteId);
            var queryParameters = new KeyValuePairCollection();
            if (pageNumber > 1)
                queryParameters.Add("pageNumber", pageNumber.ToString());
            url = AppendQueryString(url, queryParameters);
            return await InvokeAndParseAsync(HttpMethod.Get, url, authData.AuthToken, token);
        }
        #endregion

        #region Extract refreshing
        /// <summary>
        /// Takes the token and site id directly instead of AuthData. The version only gates the
        /// call, as anything below 2.6 throws, while the request always goes to the fixed 3.0 path.
        /// </summary>
        public async Task<List<ExtractRefreshTask>> GetExtractRefreshTasksAsync(Version currentApiVersion, string authToken, string siteId, CancellationToken token)
        {
            if (string.IsNullOrWhiteSpace(authToken))
                throw new ArgumentException("authToken");

            if (string.IsNullOrWhiteSpace(siteId))
                throw new ArgumentException("siteId");

            if (currentApiVersion < new Version(2, 6))
                throw new MethodNotSupportedException("@{res:MethodNotSupportedArg}", new Version(2, 6));

            //API User Reference:
            //https://help.tableau.com/current/api/rest_api/en-us/REST/rest_api_refresh_ref.htm
            var url = string.Format("3.0/sites/{0}/tasks/extractRefreshes/", siteId);

            // The tasks in this single response are parsed and returned; no further pages are
            // requested.
            var doc = await InvokeAndParseAsync(HttpMethod.Get, url, authToken, token);
            var tasks = ExtractRefreshTask.ParseExtractRefreshTasks(doc);

            return tasks;
        }
        #endregion

        #region Flows
        /// <summary>
        /// Needs version 3.3 or later and a non-empty flow id; a failure the server reports with
        /// error code 404005 gives null, and every other failure still throws.
        /// </summary>
        public async Task<Flow?> QueryFlowAsync(Version currentApiVersion, AuthData authData, string flowId, CancellationToken token)
        {
            if (currentApiVersion == null)
                throw new ArgumentNullException(nameof(currentApiVersion));
            if (currentApiVersion < new Version(3, 3))
                throw new MethodNotSupportedException("@{res:MethodNotSupportedArg}", new Version(3, 3));

            StringUtil.EnsureNonEmptyStringArgument(flowId, "flowId");
            string url = string.Format("{0}.{1}/sites/{2}/flows/{3}", currentApiVersion.Major, currentApiVersion.Minor, authData.SiteId, flowId);

            try
            {
                var doc = await InvokeAndParseAsync(HttpMethod.Get, url, authData.AuthToken, token);
                return Flow.ParseFlow(doc, true);
            }
            catch (TableauServerRestApiException e) when (e.Code == "404005")
            {
                return null;
            }
        }

        /// <summary>
        /// One unfiltered page of flows; QueryFlowsPageAsync applies the null and 3.3 checks.
        /// </summary>
        public async Task<List<Flow>> QueryFlowsForSiteAsync(Version currentApiVersion, AuthData authData, int pageNumber, CancellationToken token)
        {
            var doc = await QueryFlowsPageAsync(currentApiVersion, authData, pageNumber, null, token);
            return Flow.ParseFlows(doc, false).ToList();
        }

        /// <summary>
        /// The filter must be non-empty, so this overload always sends the filter parameter.
        /// </summary>
        public async Task<List<Flow>> QueryFlowsForSiteAsync(Version currentApiVersion, AuthData authData, int pageNumber, string filterExpression, CancellationToken token)
        {
            StringUtil.EnsureNonEmptyStringArgument(filterExpression, "filterExpression");

            var doc = await QueryFlowsPageAsync(currentApiVersion, authData, pageNumber, filterExpression, token);
            return Flow.ParseFlows(doc, false).ToList();
        }

        /// <summary>
        /// Collects every flow page under the caller's version, each page passing the 3.3 check
        /// again in QueryFlowsPageAsync.
        /// </summary>
        public async Task<List<Flow>> QueryAllFlowsForSiteAsync(Version currentApiVersion, AuthData authData, CancellationToken token)
        {
            return await QueryPaginatedItemsAsync(async (pn) =>
            {
                var doc = await QueryFlowsPageAsync(currentApiVersion, authData, pn, null, token);
                return new Tuple<XDocument, IEnumerable<Flow>>(doc, Flow.ParseFlows(doc, false));
            }, token);
        }

        /// <summary>
        /// The null and version checks sit here so that every flow list path, paged or single, is
        /// gated at 3.3.
        /// </summary>
        private async Task<XDocument> QueryFlowsPageAsync(Version currentApiVersion, AuthData authData, int pageNumber, string filterExpression, CancellationToken token)
        {
            if (currentApiVersion == null)
                throw new ArgumentNullException(nameof(currentApiVersion));
            if (currentApiVersion < new Version(3, 3))
                throw new MethodNotSupportedException("@{res:MethodNotSupportedArg}", new Version(3, 3));

            var url = string.Format("{0}.{1}/sites/{2}/flows", currentApiVersion.Major, currentApiVersion.Minor, authData.SiteId);
            var queryParameters = new KeyValuePairCollection();
            if (pageNumber > 1)
                queryParameters.Add("pageNumber", pageNumber.ToString());
            if (!string.IsNullOrEmpty(filterExpression))
                queryParameters.Add("filter", filterExpression);
            url = AppendQueryString(url, queryParameters);
            return await InvokeAndParseAsync(HttpMethod.Get, url, authData.AuthToken, token);
        }

        /// <summary>
        /// Starts a flow run and returns the id of the job the server reports; the checks run in
        /// order: null version, blank flow id, version below 3.3.
        /// </summary>
        public async Task<string> RunFlowNowAsync(Version currentApiVersion, AuthData authData, string flowId, CancellationToken token)
        {
            if (currentApiVersion == null)
                throw new ArgumentNullException(nameof(currentApiVersion));
            if (string.IsNullOrWhiteSpace(flowId))
                throw new ArgumentException(nameof(flowId));
            if (currentApiVersion < new Version(3, 3))
                throw new MethodNotSupportedException("@{res:MethodNotSupportedArg}", new Version(3, 3));

            // Link to API (TS 2022.4.1): https://help.tableau.com/current/api/rest_api/en-us/REST/rest_api_ref_flow.htm#run_flow_now
            // >>> API Error 400019 (version 3.13): Only flows published from Tableau Prep Builder can be run on Tableau Server. To run a flow from Tableau Prep Builder, connect Tableau Prep Builder to Tableau Server. For details and instructions, see https://help.tableau.com/current/prep/en-us/prep_scheduling.htm#schedule-run-manual-server in the Tableau Prep Builder online help.
            var url = string.Format("{0}.{1}/sites/{2}/flows/{3}/run", currentApiVersion.Major, currentApiVersion.Minor, authData.SiteId, flowId);

            // Empty content, otherwise yield error "405 Method Not Allowed".
            var xml = new XDocument(new XElement(NetworkUtil.Xml.Tsr));
            var content = new StringContent(xml.ToString(), Encoding.UTF8, NetworkUtil.MediaTypeOctetStream);
            var responseDoc = await InvokeAndParseAsync(HttpMethod.Post, url, authData.AuthToken, null, content, token);
            var tsxsd = responseDoc.Root.GetDefaultNamespace();
            // Takes the id attribute of the first job element anywhere in the response; First
            // throws InvalidOperationException when no job element with an id exists.
            return responseDoc.Descendants(tsxsd + "job").Attributes("id").First().Value;
        }

        /// <summary>
        /// Rejects versions below 2.6, yet the request uses the fixed 3.0 path; the returned job id
        /// is read the same way as in RunFlowNowAsync.
        /// </summary>
        public async Task<string> RunExtractRefreshTaskAsync(Version currentApiVersion, AuthData authData, string taskId, CancellationToken token)
        {
            if (currentApiVersion == null)
                throw new ArgumentNullException(nameof(currentApiVersion));
            if (string.IsNullOrWhiteSpace(taskId))
                throw new ArgumentException("Cannot determine proper task identifier. Neither invalid or empty.");
            if (currentApiVersion < new Version(2, 6))
                throw new MethodNotSupportedException("@{res:MethodNotSupportedArg}", new Version(2, 6));

            var url = "3.0/sites/" + authData.SiteId + "/tasks/extractRefreshes/" + taskId + "/runNow";

            // Empty content, otherwise yield error "405 Method Not Allowed".
            var xml = new XDocument(new XElement(NetworkUtil.Xml.Tsr));
            var content = new StringContent(xml.ToString(), Encoding.UTF8, NetworkUtil.MediaTypeOctetStream);
            var responseDoc = await InvokeAndParseAsync(HttpMethod.Post, url, authData.AuthToken, null, content, token);
            var tsxsd = responseDoc.Root.GetDefaultNamespace();
            return responseDoc.Descendants(tsxsd + "job").Attributes("id").First().Value;
        }
        #endregion

        #region File Upload
        /// <summary>
        /// Opens an upload session with a POST that has no body; the returned FileUpload carries
        /// the UploadSessionId that the append and publish calls put into their urls.
        /// </summary>
        public async Task<FileUpload> InitiateFileUploadAsync(AuthData authData, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var url = $"2.0/sites/{authData.SiteId}/fileUploads";
            var doc = await InvokeAndParseAsync(HttpMethod.Post, url, authData.AuthToken, token);
            var tsxsd = doc.Root.GetDefaultNamespace();
            return FileUpload.Parse(doc.Root.Element(tsxsd + "fileUpload"));
        }

        /// <summary>
        /// Uploads a file into an existing session, in one request when it fits in chunkLength and
        /// otherwise in consecutive chunks, and returns the FileUpload parsed from the last
        /// response.
        /// </summary>
        public async Task<FileUpload> AppendToFileUploadAsync(AuthData authData, FileUpload fileUpload, string filePath, int chunkLength, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            // The bound is 64,000,000 bytes, so a chunkLength of 67,108,864 (64 MiB) is already
            // rejected.
            if (chunkLength > 64000000) // 64 MegaBytes limit so that each Tableau REST request doesn't have more than 64MB payload in it.
                throw new ArgumentException("chunkLength shouldn't exceed the limit of 64MBytes", "chunkLength");
            // A file no longer than chunkLength is read fully into memory and sent in one PUT; an
            // empty file therefore sends one PUT with zero bytes.
            if (new System.IO.FileInfo(filePath).Length <= chunkLength)
            {
                var bytes = System.IO.File.ReadAllBytes(filePath);
                return await AppendToFileUploadAsync(authData, fileUpload, bytes, bytes.Length, token);
            }
            else
            {
                using (var file = FileSystemUtil.OpenFileForImport(filePath))
                {
                    FileUpload resultFileUpload = default;
                    // One buffer is reused for every chunk; this works because each PUT is awaited
                    // before the next read overwrites it.
                    var bytes = new byte[chunkLength];
                    int bytesRead;
                    // Each read's actual count is sent, so a short read sends a shorter chunk.
                    // Example: 150,000,000 bytes with chunkLength 64,000,000 give chunks of
                    // 64,000,000, 64,000,000 and 22,000,000 bytes when every read fills the
                    // buffer. A chunkLength of zero makes the first read return 0, so nothing is
                    // sent and default is returned.
                    while ((bytesRead = await file.ReadAsync(bytes, 0, bytes.Length, token)) != 0)
                        resultFileUpload = await AppendToFileUploadAsync(authData, fileUpload, bytes, bytesRead, token);
                    return resultFileUpload;
                }
            }
        }

        /// <summary>
        /// Sends the first bytesCount bytes of the buffer as one chunk of the session. The
        /// 64,000,000 limit is checked on the whole buffer length, not on bytesCount, so a larger
        /// buffer is rejected even for a small count.
        /// </summary>
        public async Task<FileUpload> AppendToFileUploadAsync(AuthData authData, FileUpload fileUpload, byte[] bytes, int bytesCount, CancellationToken token)
        {
            if (bytes.Length > 64000000)
                throw new ArgumentException("chunkLength shouldn't exceed the limit of 64MBytes", "bytes");
            if (bytes.Length < bytesCount)
                throw new ArgumentException("bytesCount shouldn't exceed the length of bytes", "bytesCount");
            token.ThrowIfCancellationRequested();
            var url = $"2.0/sites/{authData.SiteId}/fileUploads/{fileUpload.UploadSessionId}";
            var boundary = Guid.NewGuid().ToString("N");
            // The request_payload part is empty and is added before the file part; the multipart
            // body keeps the order in which parts are added.
            var payloadItem = new StringContent(string.Empty);
            payloadItem.Headers.TryAddWithoutValidation("Content-Disposition", "name=\"request_payload\"");
            payloadItem.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/xml");
            // Only the range from 0 to bytesCount is sent, so any stale bytes left in the reused
            // buffer beyond it stay out of the request.
            var fileItem = new ByteArrayContent(bytes, 0, bytesCount);
            fileItem.Headers.TryAddWithoutValidation("Content-Disposition", "name=\"tableau_file\"; filename=\"file\"");
            fileItem.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

            using (var mimeRequestContent = new MultipartContent("mixed", boundary))
            {
                mimeRequestContent.Add(payloadItem);
                mimeRequestContent.Add(fileItem);
                // PUT to the session url; the fileUpload element of the response is looked up in
                // the root's default namespace.
                var doc = await InvokeAndParseAsync(HttpMethod.Put, url, authData.AuthToken, null, mimeRequestContent, token);
                var tsxsd = doc.Root.GetDefaultNamespace();
                return FileUpload.Parse(doc.Root.Element(tsxsd + "fileUpload"));
            }
        }
        #endregion
    }
}
