/*
 * Builds the HttpClient a web request driver uses. BuildHttpClient fills in defaults, checks
 * arguments and parses the base URL. It then asks BuildHttpMessageHandler for the handler chain:
 * an HttpClientHandler with decompression, a connection cap, cookies, a proxy and credentials.
 * That handler is wrapped by a ConfigurableHttpHandler with an optional 429 retry rule, and by an
 * OAuth2 refresher outermost when the connector uses OAuth2. The client owns the chain, its
 * default headers are cleared, and it takes Expect-100 and timeout settings from the connector.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.OAuth2;
using Morph.DataDrivers.RestApi;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Morph.DataDrivers.WebRequests {
	public static class WebRequestHttpClientBuilder {
		/// <summary>
		/// Create an HttpClient.
		/// </summary>
		public static HttpClient BuildHttpClient(WebLocationDataConnector webLocationDataConnector, CookieContainer cookieContainer = null, WebRequestValidationContext webRequestValidationContext = null, int? maxConnectionsPerServer = null) {

			// Without a caller context, warnings from ParseBaseUrl go to a temporary context and
			// are lost.
			if (webRequestValidationContext == null) {
				webRequestValidationContext = new WebRequestValidationContext();
			}

			// A null limit falls back to ServicePointManager.DefaultConnectionLimit.
			if (maxConnectionsPerServer == null)
				maxConnectionsPerServer = ServicePointManager.DefaultConnectionLimit;

			// Zero or negative limits throw ArgumentException, even though BuildHttpMessageHandler
			// would raise them anyway.
			if (maxConnectionsPerServer < 1)
				throw new ArgumentException("It should be 1 or greater.", nameof(maxConnectionsPerServer));


			if (webLocationDataConnector == null)
				throw new ArgumentNullException(nameof(webLocationDataConnector));


			// ParseBaseUrl runs first and can throw before any handler is built. The true argument
			// makes the client dispose the handler chain with itself.
			var httpClient = new HttpClient(BuildHttpMessageHandler(
					WebRequestHelper.ParseBaseUrl(webLocationDataConnector.BaseUrl, webRequestValidationContext),
					webLocationDataConnector,
					cookieContainer,
					maxConnectionsPerServer.Value),
					true);

			// Accept any kind of content.
			httpClient.DefaultRequestHeaders.Accept.Clear();
			// Removes all default headers, so each request carries only the headers that the
			// message builder sets.
			httpClient.DefaultRequestHeaders.Clear();

			// Sends "Expect: 100-continue" unless the connector disables it.
			httpClient.DefaultRequestHeaders.ExpectContinue = !webLocationDataConnector.DontSendHeaderExpect100Continue;
			// RequestTimeout is in seconds; a value of 30 gives a 30-second limit, and when it
			// expires Send reports it as a TimeoutException.
			httpClient.Timeout = TimeSpan.FromSeconds(webLocationDataConnector.RequestTimeout);

			return httpClient;
		}

		private static HttpMessageHandler BuildHttpMessageHandler(Uri baseUrl, WebLocationDataConnector webLocationDataConnector, CookieContainer cookieContainer, int maxConnectionsPerServer) {
			// Limits below two are raised, so 1 becomes 2.
			if (maxConnectionsPerServer < 2)
				maxConnectionsPerServer = 2;

			var httpClientHandler = new HttpClientHandler {
				AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate,
				MaxConnectionsPerServer = maxConnectionsPerServer
			};

			// Cookies are only handled when a container is supplied; otherwise cookie handling is
			// switched off.
			if (cookieContainer != null) {
				httpClientHandler.UseCookies = true;
				httpClientHandler.CookieContainer = cookieContainer;
			} else {
				httpClientHandler.UseCookies = false;
			}

			// BypassProxyOnLocal is false, so local addresses also go through the proxy.
			if (webLocationDataConnector.UseProxy) {
				var webProxy = new WebProxy(webLocationDataConnector.ProxyHost, webLocationDataConnector.ProxyPort) {
					UseDefaultCredentials = false,
					BypassProxyOnLocal = false
				};

				// Proxy credentials are set only when a proxy login is given;
				// UseDefaultCredentials is off either way.
				if (!string.IsNullOrEmpty(webLocationDataConnector.ProxyLogin)) {
					webProxy.Credentials = new NetworkCredential(webLocationDataConnector.ProxyLogin, webLocationDataConnector.ProxyPassword);
				}

				httpClientHandler.Proxy = webProxy;
			}

			ApplyAuthenticationTypeToHttpClientHandler(baseUrl, webLocationDataConnector, httpClientHandler);

			// A 429 retry rule is added only when the connector enables it; otherwise the handler
			// runs with an empty rule list.
			var rules = new List<IHandlingRule>();
			if (webLocationDataConnector.HandleHttp429) {
				rules.Add(new Http429RetryRule());
			}

			DelegatingHandler handler = new ConfigurableHttpHandler(rules, httpClientHandler);
			// The OAuth2 refresher wraps the other handlers, so it handles each request before the
			// retry rules and the client handler.
			if (webLocationDataConnector.AuthenticationType == Morph.CSContracts.WebLocationAuthenticationType.OAuth2) {
				var refresher = new OAuth2Refresher(webLocationDataConnector);
				handler = refresher.BuildHttpMessageHandler(handler);
			}

			return handler;
		}
		/// <summary>
		/// WindowsIntegrated uses the process's default credentials. Basic and Digest put the login
		/// in a CredentialCache keyed by the base URL, so it is offered only for URIs under that
		/// prefix, with pre-authentication taken from the connector.
		/// </summary>
		private static void ApplyAuthenticationTypeToHttpClientHandler(Uri baseUrl, WebLocationDataConnector webLocationDataConnector, HttpClientHandler httpMessageHandler) {
			if (webLocationDataConnector.AuthenticationType == Morph.CSContracts.WebLocationAuthenticationType.WindowsIntegrated) {
				httpMessageHandler.UseDefaultCredentials = true;
			} else if (webLocationDataConnector.AuthenticationType == Morph.CSContracts.WebLocationAuthenticationType.Basic) {
				var credentials = new NetworkCredential(webLocationDataConnector.Login, webLocationDataConnector.Password);
				var cache = new CredentialCache();
				cache.Add(baseUrl, "Basic", credentials);

				httpMessageHandler.Credentials = cache;
				httpMessageHandler.PreAuthenticate = webLocationDataConnector.PreAuthenticate;
			} else if (webLocationDataConnector.AuthenticationType == Morph.CSContracts.WebLocationAuthenticationType.Digest) {
				var credentials = new NetworkCredential(webLocationDataConnector.Login, webLocationDataConnector.Password);
				var cache = new CredentialCache();
				cache.Add(baseUrl, "Digest", credentials);

				httpMessageHandler.Credentials = cache;
				httpMessageHandler.PreAuthenticate = webLocationDataConnector.PreAuthenticate;
			} else if (webLocationDataConnector.AuthenticationType != Morph.CSContracts.WebLocationAuthenticationType.None
				&& webLocationDataConnector.AuthenticationType != Morph.CSContracts.WebLocationAuthenticationType.Basic
				&& webLocationDataConnector.AuthenticationType != Morph.CSContracts.WebLocationAuthenticationType.OAuth2
				&& webLocationDataConnector.AuthenticationType != Morph.CSContracts.WebLocationAuthenticationType.ApiKey) {
				// None, OAuth2 and ApiKey leave the handler unchanged here; any other type that is
				// not handled above throws.
				throw new NotSupportedException();
			}
		}
	}
}
