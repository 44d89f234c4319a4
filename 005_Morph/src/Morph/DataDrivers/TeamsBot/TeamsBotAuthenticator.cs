using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Azure.Model;
using Morph.CSContracts.DataConnectors;

namespace Morph.DataDrivers.TeamsBot
{
    /// <summary>
    /// Provides authentication and connection testing for the Teams Bot data connector using Azure AD interactive login.
    /// </summary>
    public class TeamsBotAuthenticator
    {
        /// <summary>
        /// Performs interactive Azure AD authentication using the provided request parameters and returns the authentication result.
        /// </summary>
        /// <param name="request">The authentication request containing client ID, tenant, and optional scopes.</param>
        /// <param name="azureInteractiveAuthFeature">The interactive authentication feature to use for Azure AD login.</param>
        /// <param name="cancellationToken">Cancellation token to cancel the authentication operation.</param>
        /// <returns>An <see cref="AzureAdAuthenticationResult"/> containing the access token and related information.</returns>
        public static async Task<AzureAdAuthenticationResult> AuthenticateInteractiveAsync(AzureAdAuthenticationRequest request, IAzureInteractiveAuthFeature azureInteractiveAuthFeature, CancellationToken cancellationToken)
        {
            // Cancellation is checked before validation, so a cancelled call never reaches the
            // interactive sign-in prompt.
            cancellationToken.ThrowIfCancellationRequested();

            AzureAdAuthenticationRequest.ValidateRequest(request);

            // Empty or null scopes fall back to the connector defaults, and the result records the
            // scopes actually requested rather than the caller's input.
            var scopes = CreateScopes(request.Scopes);
            var tenant = CreateTenant(request.Tenant);
            
            // The tenant passed here is the resolved one, so a blank tenant signs in against
            // "organizations".
            var result = await azureInteractiveAuthFeature.AuthenticateInteractiveAsync(request.ClientId, tenant, scopes, cancellationToken);

            // IssueDate is local time taken after sign-in completes, not the token's own issue
            // time.
            return new AzureAdAuthenticationResult
            {
                MsalString = result.MsalString,
                AccessToken = result.AccessToken,
                UserPrincipalName = result.Username,
                ClientId = request.ClientId,
                Scopes = scopes,
                Tenant = tenant,
                IssueDate = DateTime.Now
            };
        }

        /// <summary>
        /// Builds an Azure interactive authenticator configured for the TeamsBot connector.
        /// </summary>
        /// <param name="msal">The MSAL (Microsoft Authentication Library) configuration string.</param>
        /// <param name="clientId">The client ID of the Azure AD application.</param>
        /// <returns>An initialized <see cref="AzureInteractiveAuthenticator"/>.</returns>
        public static AzureInteractiveAuthenticator BuildFrom(string msal, string clientId)
        {
            // No caller scopes or tenant are available here, so the defaults are forced: the three
            // Teams and Graph scopes and the "organizations" tenant.
            var scopes = CreateScopes(Array.Empty<string>());
            var tenant = CreateTenant(string.Empty);

            // The cached MSAL string is attached so later token requests can reuse the stored
            // sign-in.
            return new AzureInteractiveAuthenticator(clientId, tenant, scopes, null)
            {
                MsalString = msal
            };
        }

        private static string CreateTenant(string tenant)
        {
            // Null, empty or whitespace tenants all become "organizations", which limits sign-in
            // to work or school accounts.
            return string.IsNullOrWhiteSpace(tenant) ? "organizations" : tenant;
        }

        private static string[] CreateScopes(string[] scopes)
        {
            // A null array or an empty one both select the defaults; any non-empty array is used
            // as given without merging.
            return scopes is { Length: > 0 } ? scopes : new[] { "https://teams.microsoft.com/Channel.ReadBasic.All", "https://teams.microsoft.com/ChannelMessage.Send", "https://graph.microsoft.com/Team.ReadBasic.All" };
        }

        /// <summary>
        /// Tests the connection to Microsoft Graph API using the specified connector configuration and authentication settings.
        /// </summary>
        /// <param name="connector">The TeamsBot data connector containing the authentication configuration and MSAL string.</param>
        /// <param name="token">A cancellation token to cancel the connection test operation.</param>
        /// <returns>True if the connection to Microsoft Graph API is successful; otherwise, false.</returns>
        public static async Task<bool> TestConnectionAsync(TeamsBotDataConnector connector, CancellationToken token)
        {
            // The driver owns an HttpClient, so it is disposed once the single test call returns
            // or throws.
            using (var driver = new TeamsBotDriver(connector))
            {
                return await driver.TestGraphApiConnectionAsync(token);
            }
        }
    }
}
