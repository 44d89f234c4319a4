/*
 * Creates a WebRequestDriver for a connector. It checks both arguments, builds the HttpClient
 * through WebRequestHttpClientBuilder and gives it the caller's cookie container, or a fresh one
 * so cookies persist across that driver's requests.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.RestApi;
using System;
using System.Net;

namespace Morph.DataDrivers.WebRequests {
	public static class WebRequestDriverBuilder {
		/// <summary>
		/// The default of one connection per server is raised to two by BuildHttpMessageHandler.
		/// </summary>
		public static WebRequestDriver Build(WebLocationDataConnector dataConnector, WebRequestValidationContext webRequestValidationContext, int maxConnectionsPerServer = 1, CookieContainer cookieContainer = null) {
			if (dataConnector == null)
				throw new ArgumentNullException(nameof(dataConnector));
			if (webRequestValidationContext == null)
				throw new ArgumentNullException(nameof(webRequestValidationContext));

			var httpClient = WebRequestHttpClientBuilder.BuildHttpClient(dataConnector, 
					cookieContainer ?? new CookieContainer(), 
					webRequestValidationContext,
					maxConnectionsPerServer
				);

			return new WebRequestDriver(httpClient, dataConnector);
		}
	}
}
