using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Azure.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.OData
{

	/// <summary>
	/// A class for authenticating on the inside Azure Active Directory | Entra Id, using a provided public client app registration (i.e. client id) specific to the Microsoft OData connector.
	/// </summary>
	public class MicrosoftODataAuthenticator
	{
		#region public API

		/// <summary>
		/// Authenticates interactively.
		/// </summary>
		public static async System.Threading.Tasks.Task<AzureAdAuthenticationResult> AuthenticateInteractiveAsync
				(AzureAdAuthenticationRequest request, IAzureInteractiveAuthFeature azureInteractiveAuthFeature, CancellationToken cancellationToken)
		{
			// Cancellation is checked before validation so a cancelled call never reaches the
			// interactive prompt.
			cancellationToken.ThrowIfCancellationRequested();
			AzureAdAuthenticationRequest.ValidateRequest(request);

			var scopes = request.Scopes;
			var tenant = TtenantnIfNotPresent(request.Tenant);

			var res = await azureInteractiveAuthFeature.AuthenticateInteractiveAsync(request.ClientId, tenant, scopes, cancellationToken);

			// IssueDate is local time (DateTime.Now), not UTC; consumers comparing it against
			// token expiry must account for that.
			var result = new AzureAdAuthenticationResult()
			{
				MsalString = res.MsalString,
				AccessToken = res.AzureResult.AccessToken,
				UserPrincipalName = res.AzureResult.Account.Username,
				ClientId = request.ClientId,
				Scopes = scopes,
				Tenant = tenant,
				IssueDate = DateTime.Now,
			};
			return result;
		}

		public static async Task RevokeTokenAsync(MicrosoftODataConnector connector)
		{
			// The authenticator is disposable, so it is scoped to this call;
			// MsalMutableStateBroker receives the connector, so state changes from the revoke go
			// through it.
			using (var self = BuildFrom(connector))
			{
				await self.RevokeTokenAsync();
			}
		}

		public static async Task TestConnectionAsync(MicrosoftODataConnector connector, CancellationToken token)
		{
			using (var s = new ODataDriver(connector))
			{
				await s.TestConnectionAsync(token);
			}
		}
		#endregion public API

		public static AzureInteractiveAuthenticator BuildFrom(MicrosoftODataConnector dataConnector)
		{
			// Checked before any member access so callers get ArgumentNullException rather than
			// NullReferenceException.
			if (dataConnector is null)
			{
				throw new ArgumentNullException(nameof(dataConnector));
			}

			var scopes = dataConnector.Scopes;

			var tenant = TtenantnIfNotPresent(dataConnector.Tenant);

			// MsalString is copied from the connector so a previously cached sign-in can be reused
			// instead of prompting again.
			return new AzureInteractiveAuthenticator(dataConnector.ClientId, tenant, scopes,
				new MsalMutableStateBroker(dataConnector))
			{ MsalString = dataConnector.MsalString };
		}

		/// <summary>
		/// Blank, whitespace-only or null tenant falls back to AzureAdConstants.DefaultTenant, so "  " is
		/// treated the same as no tenant.
		/// </summary>
		static string TtenantnIfNotPresent(string t)
		{
			if (!string.IsNullOrWhiteSpace(t))
			{
				return t;
			}
			return AzureAdConstants.DefaultTenant;
		}
	}
}
