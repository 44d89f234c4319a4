/*
 * Runs a diagnostic credential check for a SharePoint connector and reports each step through the
 * caller's logging callback. It builds a context for the connector, discards its cached
 * credentials, then runs a plain query and reads the Site and the Web, in that order. A failure of
 * the plain query or of the Web read is logged and rethrown wrapped. A failure of the Site read is
 * only logged. Cancellation always propagates unchanged.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.SharePoint.ClientContextHelpers;

namespace Morph.DataDrivers.SharePoint;

public static class SharePointUtil
{
	public static async Task TestCredentialsAsync(SharePointDataConnector connector, Action<string> loggerCallback, CancellationToken cancellationToken)
	{
		using ClientContextWithCancellation context = ClientContextWithCancellation.ForConnector(connector, cancellationToken);
		// This runs before any query, so none of the requests below start from credentials the
		// context had already cached.
		await context.InvalidateCachedCredentialsAsync(cancellationToken);

		loggerCallback("Testing credentials.");
		loggerCallback("SharePoint URL: " + connector.SiteUrl);
		loggerCallback("Authentication type: " + connector.AuthFlow.ToString());
		// Only whether a username or password is present is logged. Their values are never
		// written.
		loggerCallback("Username specified: " + (!string.IsNullOrWhiteSpace(connector.UserName) ? "yes" : "no"));
		loggerCallback("Password specified: " + (!string.IsNullOrWhiteSpace(connector.Password) ? "yes" : "no"));

		try
		{
			await context.ExecuteQueryAsync();
			loggerCallback("Request is successful.");
			loggerCallback("Server version: " + context.ServerVersion?.ToString());
			loggerCallback("Server library version: " + context.ServerLibraryVersion?.ToString());
			loggerCallback("Server schema version: " + context.ServerSchemaVersion?.ToString());
			loggerCallback("Request schema version: " + context.RequestSchemaVersion?.ToString());
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			string msg = $"Request failed: {ex.Message}";
			loggerCallback(msg);

			if (ex is WebException wex && wex.Response != null)
			{
				// The hint is appended with no separator, so a 401 under Basic gives "Request
				// failed: <message>Check MFA.".
				if (connector.AuthFlow == SharePointAuthFlow.Basic && wex.Response is HttpWebResponse httpResp && httpResp.StatusCode == HttpStatusCode.Unauthorized)
				{
					msg += "Check MFA.";
				}

				PrintWebExceptionHeaders(wex.Response);
			}

			// Throwing here skips the Site and Web reads, and the caller receives the composed
			// message.
			throw new Exception(msg, ex);
		}
		
		try
		{
			Site siteFromCtx = await context.GetSiteAsync();
			loggerCallback("Request using .Site:");
			loggerCallback("Site URL from properties: " + siteFromCtx.Url);
			loggerCallback("Site MaxItemsPerThrottledOperation: " + siteFromCtx.MaxItemsPerThrottledOperation.ToString());
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			// A failed Site read does not stop the test, which goes on to the Web read.
			string msg = $"Request failed: {ex.Message}";
			loggerCallback(msg);
		}
		
		try
		{
			Web web = await context.GetWebAsync();
			loggerCallback("Request using .Web:");
			loggerCallback("Web title: " + web.Title);
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			string msg = $"Request failed: {ex.Message}";
			loggerCallback(msg);

			if (ex is WebException wex && wex.Response != null)
			{
				PrintWebExceptionHeaders(wex.Response);
			}

			throw new Exception(msg, ex);
		}

		// This local function uses the captured callback to log each response header as "name:
		// value".
		void PrintWebExceptionHeaders(WebResponse response)
		{
			loggerCallback("Web exception response headers:");
			foreach (string key in response.Headers.AllKeys)
			{
				loggerCallback(key + ": " + response.Headers[key]);
			}
		}
	}
}
