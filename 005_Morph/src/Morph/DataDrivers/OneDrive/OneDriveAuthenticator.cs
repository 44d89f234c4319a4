/*
 * Runs Azure AD interactive sign-in and token revocation for OneDrive connectors, and tests their
 * connections. Both the sign-in path and BuildFrom replace a blank tenant and an empty scope list
 * with the same defaults before passing them to the Azure authenticator. Sign-in returns the token
 * together with those resolved values and a local-time issue date. Revocation rebuilds an
 * authenticator from the connector's stored client, tenant, scopes and MSAL string.
 */
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Azure.Model;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.OneDrive
{
    public class OneDriveAuthenticator
    {
        public OneDriveAuthenticator()
        {
        }
        public static async Task<AzureAdAuthenticationResult> AuthenticateInteractiveAsync(AzureAdAuthenticationRequest request, IAzureInteractiveAuthFeature azureInteractiveAuthFeature, CancellationToken cancellationToken)
        {
            // Cancellation is checked before validation, so a cancelled call does no work.
            cancellationToken.ThrowIfCancellationRequested();
            AzureAdAuthenticationRequest.ValidateRequest(request);
            string[] scopes = GetScopes(request.Scopes);
            string tenant = GetTenant(request.Tenant);
            var result = await azureInteractiveAuthFeature.AuthenticateInteractiveAsync(request.ClientId, tenant, scopes, cancellationToken);
            // Tenant and Scopes hold the resolved values, for example "common" when the request
            // left the tenant blank.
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
        
        public static async Task RevokeTokenAsync(OneDriveDataConnector connector)
        {
            // The using declaration disposes the authenticator once revocation completes or
            // throws.
            using var authenticator = BuildFrom(connector);           
            await authenticator.RevokeTokenAsync();
        }

        public static AzureInteractiveAuthenticator BuildFrom(OneDriveDataConnector dataConnector)
        {
            if (dataConnector is null)
            {
                throw new ArgumentNullException(nameof(dataConnector));
            }

            var scopes = GetScopes(dataConnector.Scopes);
            var tenant = GetTenant(dataConnector.Tenant);
            return new AzureInteractiveAuthenticator(
                dataConnector.ClientId,
                tenant,
                scopes,
                new MsalMutableStateBroker(dataConnector)
            )
            {
                MsalString = dataConnector.MsalString
            };
        }

        private static string GetTenant(string tenant)
            => string.IsNullOrWhiteSpace(tenant) ? "common" : tenant;

        /// <summary>
        /// A null or empty scope array becomes the two defaults; a non-empty array is returned as
        /// is and is not merged with them.
        /// </summary>
        private static string[] GetScopes(string[] scopes)
            => scopes is not null && scopes.Length > 0
                ? scopes
                : [
                    "Files.ReadWrite",
                    "User.Read"
                ];

        public static async Task TestConnectionAsync(OneDriveDataConnector connector, IFileSessionPool fileSessionPool, CancellationToken token)
        {
            // The driver is disposed after the test, whether the test passes or throws.
            using var driver = new OneDriveDriver(connector, fileSessionPool);
            await driver.TestConnectionAsync(token);
        }
    }
}
