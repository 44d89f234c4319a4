/*
 * Authenticates SharePoint requests with a bearer token from an Azure app secret instead of
 * context credentials. PrepareContext switches the context to anonymous with no credentials.
 * PrepareRequest then adds an Authorization header to each request. Cache invalidation is passed
 * on to the underlying authenticator.
 */
using System.Threading;
using Microsoft.SharePoint.Client;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common.Azure;
using System.Threading.Tasks;

namespace Morph.DataDrivers.SharePoint.ClientContextHelpers
{
	public class SharePointAppPrincipalAuthenticator : ISharepointContextAuthenticator
	{
		private readonly SharePointDataConnector _connector;
		private readonly AzureAppSecretAuthenticator _authenticator;

		public SharePointAppPrincipalAuthenticator(SharePointDataConnector connector)
			: this(connector, connector.SiteUrl)
		{
		}

		public SharePointAppPrincipalAuthenticator(SharePointDataConnector connector, string siteUrl)
		{
			_connector = connector;
			// Any AuthFlow other than ApplicationSecret is rejected at construction.
			if (connector.AuthFlow != SharePointAuthFlow.ApplicationSecret)
			{
				throw new System.ArgumentException("This authenticator supports only certificate-bsed authentication flow!");
			}

			// Token state goes through an MsalMutableStateBroker over the connector; scopes come
			// from the connector's client-credential defaults.
			_authenticator = new AzureAppSecretAuthenticator(
				connector.ClientId,
				connector.ClientSecret,
				connector.Tenant,
				connector.GetClientCredFlowDefaultScopes(),
				new MsalMutableStateBroker(connector)
			);
		}

		public void PrepareContext(ClientContextWithCancellation context)
		{
			context.Credentials = null;
			context.AuthenticationMode = ClientAuthenticationMode.Anonymous;
		}

		public async Task PrepareRequest(WebRequestEventArgs args, CancellationToken token)
		{
			var token1 = await _authenticator.GetAccessTokenAsync(token).ConfigureAwait(false);
			// The header value is the bearer key, a space, then the token.
			args.WebRequestExecutor.RequestHeaders[RestDataConnection.AuthorizationHeaderKey] = RestDataConnection.BearerTokenKey + " " + token1;
		}

		public Task InvalidateCachedCredentialsAsync(CancellationToken cancellationToken)
		{
			return _authenticator.InvalidateCachedCredentialsAsync(cancellationToken);
		}
	}
}
