/*
 * Sets up Azure AD interactive sign-in for the SharePoint connector. AuthenticateInteractiveAsync
 * validates a request, applies default scopes and tenant, runs the supplied interactive feature
 * and packs its token, MSAL state and user name into a result. BuildFrom turns a stored
 * SharePointDataConnector into an AzureInteractiveAuthenticator seeded with its MSAL string, which
 * RevokeTokenAsync uses once and disposes. Both paths share ResolveScopes and ResolveTenant, so
 * blank input falls back identically.
 */
namespace Morph.DataDrivers.SharePoint
{
    using Morph.CSContracts.DataConnectors;
    using Morph.DataDrivers.Common.Azure;
    using Morph.DataDrivers.Common.Azure.Model;
    using Morph.DataDrivers.FileTransfer.SessionPool;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public partial class SharePointAuthenticator
    {
        public static async Task<AzureAdAuthenticationResult> AuthenticateInteractiveAsync(
            AzureAdAuthenticationRequest request,
            IAzureInteractiveAuthFeature? azureInteractiveAuthFeature,
            string[] defaultScopes, 
            CancellationToken cancellationToken)
        {
            // Checked first, so a cancelled call throws OperationCanceledException before any
            // validation or sign-in.
            cancellationToken.ThrowIfCancellationRequested();

            AzureAdAuthenticationRequest.ValidateRequest(request);

            // Example: null or empty request.Scopes gives defaultScopes; a tenant of "   " becomes
            // CommonTenant.
            var scopesToUse = ResolveScopes(request.Scopes, defaultScopes);
            var tenantToUse = ResolveTenant(request.Tenant);
            // azureInteractiveAuthFeature is declared nullable, so it is checked before use.
            if (azureInteractiveAuthFeature is null)
                throw new ArgumentNullException(nameof(azureInteractiveAuthFeature));
            var result = await azureInteractiveAuthFeature.AuthenticateInteractiveAsync(
                request.ClientId,
                tenantToUse,
                scopesToUse,
                cancellationToken);

            // IssueDate is read after the await, so it marks when sign-in finished.
            return new AzureAdAuthenticationResult
            {
                MsalString = result.MsalString,
                AccessToken = result.AccessToken,
                UserPrincipalName = result.Username,
                ClientId = request.ClientId,
                Scopes = scopesToUse,
                Tenant = tenantToUse,
                IssueDate = DateTime.UtcNow
            };
        }

        public static async Task RevokeTokenAsync(SharePointDataConnector connector)
        {
            // The authenticator is disposed when the method returns, after the revoke completes.
            using var authenticator = BuildFrom(connector);
            await authenticator.RevokeTokenAsync();
        }

        public static AzureInteractiveAuthenticator BuildFrom(SharePointDataConnector dataConnector)
        {
            if (dataConnector is null)
                throw new ArgumentNullException(nameof(dataConnector));

            var scopes = ResolveScopes(dataConnector.Scopes, dataConnector.GetClientCredFlowDefaultScopes());
            var tenant = ResolveTenant(dataConnector.Tenant);

            var authenticator = new AzureInteractiveAuthenticator(
                dataConnector.ClientId, 
                tenant, 
                scopes,
                 new MsalMutableStateBroker(dataConnector))
            {
                MsalString = dataConnector.MsalString,
            };

            return authenticator;
        }

        private static string ResolveTenant(string tenant)
        {
            if (!string.IsNullOrWhiteSpace(tenant))
                return tenant;

            return AzureInteractiveAuthenticator.CommonTenant;
        }

        private static string[] ResolveScopes(string[] requestedScopes, string[] defaultScopes)
        {
            // The pattern fails for both null and a zero-length array, so either falls back to
            // defaultScopes.
            if (requestedScopes is { Length: > 0 })
                return requestedScopes;

            return defaultScopes;
        }
    }
}
