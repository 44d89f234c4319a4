/*
 * Authenticates SharePoint requests with bearer tokens from an interactive Azure sign-in. The
 * constructor accepts only connectors with the MFA flow and seeds its authenticator from the
 * connector's saved MsalString. PrepareContext clears the context credentials. PrepareRequest adds
 * the token header only once the connector reports it was authorized. AuthenticateInteractiveAsync
 * runs the sign-in itself and returns the result for the caller to keep, and RevokeTokenAsync
 * revokes through a broker over the connector.
 */
using System;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Azure.Model;
using Morph.DataDrivers.SharePoint.ClientContextHelpers;

namespace Morph.DataDrivers.SharePoint.ClientContextHelpers
{
	public class SharePointMfaAuthenticator : ISharepointContextAuthenticator
	{
		private readonly SharePointDataConnector _connector;
		private readonly string _siteUrl;
		private readonly AzureInteractiveAuthenticator _authenticator;

		public SharePointMfaAuthenticator(SharePointDataConnector connector) : this(connector, connector.SiteUrl)
		{
		}

		public SharePointMfaAuthenticator(SharePointDataConnector connector, string siteUrl)
		{
			_connector = connector;
			_siteUrl = siteUrl;
			if (connector.AuthFlow != SharePointAuthFlow.MFA)
			{
				throw new System.ArgumentException("This authenticator supports only interactive authentication flow (login + MFA)");
			}
			_authenticator = new AzureInteractiveAuthenticator(
				connector.ClientId,
				connector.Tenant,
				connector.CalculateScopes().ToArray(),
				new MsalMutableStateBroker(connector));
			// Loads the connector's saved MSAL state into the authenticator that PrepareRequest
			// uses.
			_authenticator.MsalString = connector.MsalString;
		}

		public void PrepareContext(ClientContextWithCancellation context)
		{
			context.Credentials = null;
			context.AuthenticationMode = ClientAuthenticationMode.Anonymous;
		}

		public async Task PrepareRequest(WebRequestEventArgs args, CancellationToken token)
		{
			// Fails before asking for a token when the connector is not marked as authorized.
			if (!_connector.WasAuthorized)
			{
				throw new System.InvalidOperationException("Not authorized!");
			}

			var azureToken = await _authenticator.GetAccessTokenAsync(token);
			args.WebRequestExecutor.RequestHeaders[RestDataConnection.AuthorizationHeaderKey] = RestDataConnection.BearerTokenKey + " " + azureToken;
		}

		public Task InvalidateCachedCredentialsAsync(CancellationToken cancellationToken)
		{
			return _authenticator.InvalidateCachedCredentialsAsync(cancellationToken);
		}

		public async Task<AzureAdAuthenticationResult> AuthenticateInteractiveAsync(CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			// A separate authenticator with a null broker is used and disposed afterwards, so this
			// sign-in is not written through the connector's broker; its MsalString is copied into
			// the result instead.
			using (var authenticator = new AzureInteractiveAuthenticator(
				_connector.ClientId,
				_connector.Tenant,
				_connector.CalculateScopes().ToArray(),
				null))
			{
				var result = await authenticator.AuthenticateInteractiveAsync(cancellationToken);
				// IssueDate is the local time at which the result is built.
				return new AzureAdAuthenticationResult
				{
					MsalString = authenticator.MsalString,
					AccessToken = result.AccessToken,
					UserPrincipalName = result.Account.Username,
					Scopes = result.Scopes.ToArray<string>(),
					Tenant = result.TenantId,
					ClientId = _connector.ClientId,
					IssueDate = System.DateTime.Now
				};
			}
		}

		public async Task RevokeTokenAsync()
		{
			var broker = new MsalMutableStateBroker(_connector);
			// Only the MFA flow revokes; for any other flow the method does nothing.
			if (_connector.AuthFlow == SharePointAuthFlow.MFA)
			{
				var authenticator = new AzureInteractiveAuthenticator(
					_connector.ClientId,
					_connector.Tenant,
					_connector.CalculateScopes().ToArray(),
					broker);
				await authenticator.RevokeTokenAsync();
			}
		}

	}
}
