/*
 * Lets a SharePoint client context use the default authentication mode with no explicit
 * credentials, for sites not hosted on .sharepoint.com. Construction fails for .sharepoint.com
 * hosts, and request preparation and credential invalidation do nothing.
 */
using Microsoft.SharePoint.Client;
using Morph.CSContracts.DataConnectors;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.SharePoint.ClientContextHelpers
{
	/// <summary>
	/// Prepares authentication params required for SharePoint context.
	/// </summary>
	public class WindowsSharepointContextAuthenticator : ISharepointContextAuthenticator
	{
		public WindowsSharepointContextAuthenticator(SharePointDataConnector connector, string siteUrl)
		{
			// The connector is not used; only the host of the site URL is checked.
			if (CommonHelpers.IsSharePointOnlineUrl(siteUrl))
			{
				throw new Exception("Cannot use window credentials for sharepoint Online");
			}
		}

		public void PrepareContext(ClientContextWithCancellation context)
		{
			context.AuthenticationMode = ClientAuthenticationMode.Default;
		}

		public Task PrepareRequest(WebRequestEventArgs args, CancellationToken token)
		{
			return Task.CompletedTask;
		}

		public Task InvalidateCachedCredentialsAsync(CancellationToken cancellationToken)
		{
			return Task.CompletedTask;
		}
	}
}
