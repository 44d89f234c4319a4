/*
 * Supplies a user name and password to a SharePoint client context. The constructor checks the
 * site URL and the connector's user name and password. PrepareContext turns them into credentials.
 * The per-request and cache-clearing methods do nothing.
 */
using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Microsoft.SharePoint.Client;

namespace Morph.DataDrivers.SharePoint.ClientContextHelpers
{
	/// <summary>
	/// Prepares authentication params required for SharePoint context.
	/// </summary>
	public class BasicSharepointContextAuthenticator : ISharepointContextAuthenticator
	{
		readonly SharePointDataConnector connector;
		readonly string siteUrl;

		public BasicSharepointContextAuthenticator(
			SharePointDataConnector connector,
			string siteUrl
			)
			{
				this.connector = connector;
				this.siteUrl = siteUrl;

				// Runs after both fields are set, because the checks read them; a blank value
				// fails construction.
				Init();
			}

		/// <summary>
		/// Initializes the QueryInfo item by verifying connector properties.
		/// </summary>
		void Init()
		{
			StringUtil.EnsureNonEmptyStringArgument(siteUrl, nameof(siteUrl));
			StringUtil.EnsureNonEmptyStringArgument(connector.UserName, nameof(connector.UserName));
			StringUtil.EnsureNonEmptyStringArgument(connector.Password, nameof(connector.Password));
		}

		public void PrepareContext(ClientContextWithCancellation context)
		{
			// The host test below uses the site URL with its query and fragment removed; hosts
			// ending in .sharepoint.com take the online branch.
			var siteDualUrl = CommonHelpers.GetWebUrl(siteUrl);

			context.AuthenticationMode = ClientAuthenticationMode.Default;

			// If this is a sharepoint online tenanant, then use sharepoint online credentials.
			if (CommonHelpers.IsSharePointOnlineUrl(siteDualUrl))
			{
				var securePassword = new SecureString();
				// SharePointOnlineCredentials takes the password as a SecureString, so the
				// password is copied in one character at a time.
				System.Array.ForEach(connector.Password.ToCharArray(), c => securePassword.AppendChar(c));
				context.Credentials = new SharePointOnlineCredentials(connector.UserName, securePassword);
			}
			else
			{
				context.Credentials = new NetworkCredential(connector.UserName, connector.Password);
			}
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
