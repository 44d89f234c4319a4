/*
 * Sends XML requests to a Tableau server's REST API through one HttpClient and keeps a sign-in
 * token valid across calls. Public calls go through SendRequestAsync, which asks
 * AcquireAuthDataAsync for a token, builds the HTTP message and hands the response to a
 * caller-supplied handler. A token is taken from the connector's stored state where possible.
 * Otherwise the handler signs in and writes the new auth data back to the connector. A
 * TokenExpired error causes a retry that passes on the rejected token, so a different token is
 * obtained.
 */
using Morph.CSContracts.DataConnectors;
using static Morph.CSContracts.Logging.Loggers;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau.RestApi.DTO;
using Morph.DataDrivers.Tableau.RestApi.Exceptions;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using System.Net.Http;
using System.Net.Http.Headers;

using Morph.CSContracts.Logging;
using System.Xml.Linq;

namespace Morph.DataDrivers.Tableau.RestApi
{
    public class RequestHandler : IDisposable
    {
        /// <summary>
        /// Supplies the host address and holds the stored auth state that is read and updated here.
        /// </summary>
        readonly TableauDataConnectorBase connector;
        /// <summary>
        /// Owned by this instance and released only in Dispose.
        /// </summary>
        readonly HttpClient httpClient;

        public RequestHandler(TableauDataConnectorBase connector)
        {
            if (connector == null)
                throw new ArgumentNullException(nameof(connector));

            var connectorUri = new Uri(NetworkUtil.MakeUriWithSlash(connector.HostAsUri), "/api/3.2");

            this.connector = connector;
            httpClient = CreateHttpClient(connectorUri);
        }

        public void Dispose()
        {
            httpClient.Dispose();
        }

        /// <summary>
        /// Without the trailing slash added below, relative request paths would replace the last
        /// segment "3.2" instead of being appended to it.
        /// </summary>
        internal static HttpClient CreateHttpClient(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));

            // url needs to end with a slash
            if (!uri.AbsoluteUri.EndsWith("/"))
                uri = new Uri(uri.AbsoluteUri + "/");

            var handler = new HttpClientHandler()
            {
                ClientCertificateOptions = ClientCertificateOption.Automatic
            };

            var client = new HttpClient(handler)
            {
                BaseAddress = uri
            };
            // Every request asks for XML, which the XmlResponseHandler used here parses, and
            // carries no-cache and no-store directives.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/xml")
            );
            client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue()
            {
                NoCache = true,
                NoStore = true
            };
            // The client itself never times out; SendHttpRequestAsync applies a per-request limit
            // through TaskUtil.AddTimeout instead.
            client.Timeout = Timeout.InfiniteTimeSpan;

            return client;
        }

        public async Task TestConnectorAsync(CancellationToken cancellationToken)
        {
            await SignInAndStoreAsync(cancellationToken);
        }

        public async Task<ServerInfo> GetServerInfoAsync(CancellationToken cancellationToken)
        {
            var request = new GetServerInfoRequest();

            XDocument doc = await SendRequestAsync(request, new XmlResponseHandler(cancellationToken), cancellationToken);

            var serverInfo = doc
                .Element(Settings.XNameSpace + "tsResponse")
                .Element(Settings.XNameSpace + "serverInfo");

            // Missing version elements fall back to "0.0", but Version.Parse below still throws if
            // the text is present and not a valid version.
            string productVersion = serverInfo.GetValue(Settings.XNameSpace + "productVersion", defaultValue: "0.0");
            string restApiVersion = serverInfo.GetValue(Settings.XNameSpace + "restApiVersion", defaultValue: "0.0");
            string productVersionBuild = serverInfo.GetValue(Settings.XNameSpace + "productVersion", "build");

            // A missing or non-numeric build string becomes 0.0.0 instead of failing the whole
            // call.
            if (!Version.TryParse(productVersionBuild, out var productBuildVersion))
                productBuildVersion = new Version(0, 0, 0);

            return new ServerInfo()
            {
                ProductVersion = Version.Parse(productVersion),
                ProductBuildVersion = productBuildVersion,
                RestApiVersion = Version.Parse(restApiVersion),

                ProductBuild = serverInfo.TryGetValue(Settings.XNameSpace + "productVersion", "build"),
                ProductBuildFullName = serverInfo.TryGetValue(Settings.XNameSpace + "productVersion", "type")
            };
        }

        /// <summary>
        /// Performs Sign in request for the provided connector. Then updates the connector state with the
        /// actions results (so that future operations can reuse login data).
        /// </summary>
        async Task<TableauAuthData> SignInAndStoreAsync(CancellationToken token)
        {
            // The sign-in must succeed before the state is updated, so a failed sign-in leaves the
            // connector's stored auth data unchanged.
            TableauAuthData authData = await MakeSignInRequest(token);

            await connector.UpdateState(authData, token);

            return authData;
        }

		public async Task SignOutAsync(string authToken, CancellationToken token)
		{
			// SendRequestAsync still acquires a token itself, signing in if needed, and passes
			// that token to the message; the token given here only reaches the request's
			// constructor.
			var request = new SignOutRequest(authToken);

			await SendRequestAsync(request, new XmlResponseHandler(token), token);
		}

        async Task<T> SendRequestCoreAsync<T>(IRequest request, IResponseHandler<T> responseHandler,
            string authToken, int requestTimeoutInSeconds, Exception timeoutException, CancellationToken token)
        {
            using var httpRequest = request.CreateHttpRequestMessage(authToken);

            return await SendHttpRequestAsync(httpRequest, responseHandler, requestTimeoutInSeconds, timeoutException, token);
        }

        async Task<T> SendHttpRequestAsync<T>(HttpRequestMessage request, IResponseHandler<T> responseHandler,
            int requestTimeoutInSeconds, Exception timeoutException, CancellationToken token)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (responseHandler == null)
                throw new ArgumentNullException(nameof(responseHandler));

            token.ThrowIfCancellationRequested();

            // A value of 0 or less means "use the default": 0 becomes 30 seconds, which is passed
            // on as 30000 ms.
            if (requestTimeoutInSeconds <= 0)
                requestTimeoutInSeconds = 30;

            timeoutException ??= new Exception(RestApiErrors.UnexpectedHttpError);

            var response = await TaskUtil.AddTimeout(
                t => httpClient.SendAsync(request, t),
                requestTimeoutInSeconds * 1000,
                timeoutException,
                cancellationToken: token
            );

            // The response is wrapped so that the wrapper is disposed once the handler has
            // finished with it.
            using var result = new OptionallyDisposable<HttpResponseMessage>(response);
            return await responseHandler.HandleResponse(result);
        }

        public async Task<TableauAuthData> MakeSignInRequest(CancellationToken cancellationToken)
        {
            // The request is sent straight through SendHttpRequestAsync with no token. Going
            // through SendRequestAsync would call AcquireAuthDataAsync, which can sign in again
            // and loop.
            var request = new SignInRequest(connector);
            using var httpRequest = request.CreateHttpRequestMessage(null);
            XDocument doc = await SendHttpRequestAsync(httpRequest,
                new XmlResponseHandler(cancellationToken), 0, null, cancellationToken);

            return request.ParseResult(doc);
        }

        /// <summary>
        /// Obtains token to access content on a site. Token is reused from connector's state when possible.
        /// </summary>
        public async Task<(string,string)> GetSiteData(CancellationToken token)
        {
            var auth = await AcquireAuthDataAsync(null, token);

            return (auth.SiteId, auth.SiteContentUrl);
        }

        /// <summary>
        /// authToken is the token that the previous attempt used, or null on the first attempt. For
        /// example, the first attempt passes null and gets stored token "A" from GetAuthData(true).
        /// If the server then reports TokenExpired, the retry passes "A" and skips the stored-state
        /// lookup. If GetAuthData(false) also returns "A", the handler signs in and stores a new
        /// token "B".
        /// </summary>
        async Task<TableauAuthData> AcquireAuthDataAsync(string authToken, CancellationToken cancellationToken)
        {
            async Task<TableauAuthData> FetchAuthDataAsync(bool useState, CancellationToken token)
            {
                var fetched = await connector.GetAuthData(useState, token);

                // Expired auth data is treated like none, so the caller falls through to the next
                // source.
                return (fetched != null && !fetched.IsExpired) ? fetched : null;
            }

            // Reusing existing connector's token (if any)
            var authData = (authToken == null)
                ? await FetchAuthDataAsync(true, cancellationToken)
                : null;

            // The same check is repeated after each source, so a token equal to the rejected one
            // is never reused.
            if ((authData == null) || (authData.AuthToken == authToken))
                authData = await FetchAuthDataAsync(false, cancellationToken);

            if ((authData == null) || (authData.AuthToken == authToken))
                authData = await SignInAndStoreAsync(cancellationToken);

            Drivers.Verbose("Using authentication token '{0}' {1}",
                LogTools.ObfuscateIfVerbose(connector.Id), LogTools.ObfuscateIfVerbose(authData.AuthToken));

            return authData;
        }

		public Task<T> SendRequestAsync<T>(IRequest request, IResponseHandler<T> responseHandler, CancellationToken token)
		{
            return SendRequestAsync(request, responseHandler, 0, null, token);
		}

		public async Task<T> SendRequestAsync<T>(IRequest request, IResponseHandler<T> responseHandler,
            int requestTimeoutInSecons, Exception timeoutException, CancellationToken token)
        {
            // This variable is captured by the retry action so that each attempt passes the token
            // used by the attempt before it to AcquireAuthDataAsync.
            string authToken = null;
            T result = default;

            // Only TableauServerRestApiException with code TokenExpired is retried, with at most 3
            // retries and 300 and 300 as the interval bounds. Other exceptions, and failure after
            // the last retry, are thrown to the caller.
            await GenericRetryHelper
                .WithMaxRetries(3)
                .WithRandomRetryIntervalSelector(300, 300)
                .RetryIf<TableauServerRestApiException>(e => e.Code == RestApiErrors.TokenExpired)
                .ThrowOnFailure()
                .ForAsyncAction(async () =>
                {
                    TableauAuthData authData = await AcquireAuthDataAsync(authToken, token);
                    authToken = authData.AuthToken;
                    result = await SendRequestCoreAsync(request, responseHandler, authData.AuthToken,
                        requestTimeoutInSecons, timeoutException, token);
                })
                .Run(token);

            // Holds the value set by the last successful attempt; it is default only if no attempt
            // completed, and in that case ThrowOnFailure has configured an exception.
            return result;
        }
    }
}
