using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Azure.Model;

namespace Morph.DataDrivers.AzureBlobStorage;

public class AzureBlobStorageAuthenticator
{
    /// <summary>
    /// Authenticates a user interactively.
    /// </summary>
    /// <param name="request">Request for authentication.</param>
    /// <param name="azureInteractiveAuthFeature">Azure interactive authentication feature.</param>
    public static async Task<AzureAdAuthenticationResult> AuthenticateInteractiveAsync(AzureAdAuthenticationRequest request,
        IAzureInteractiveAuthFeature azureInteractiveAuthFeature, CancellationToken cancellationToken)
    {
        // Cancellation is checked before validation so a cancelled call does no work.
        cancellationToken.ThrowIfCancellationRequested();
        AzureAdAuthenticationRequest.ValidateRequest(request);

        // Defaults are filled before the sign-in, and the same resolved values go into the result,
        // so it records the scopes and tenant actually used.
        var scopes = ResolveScopes(request.Scopes);
        var tenant = ResolveTenant(request.Tenant);

        var result = await azureInteractiveAuthFeature.AuthenticateInteractiveAsync(
            request.ClientId, tenant, scopes, cancellationToken);

        return new AzureAdAuthenticationResult
        {
            MsalString = result.MsalString,
            AccessToken = result.AccessToken,
            UserPrincipalName = result.Username,
            ClientId = request.ClientId,
            Scopes = scopes,
            Tenant = tenant,
            IssueDate = System.DateTime.Now,
        };
    }

    /// <summary>
    /// Revokes the token stored in the data connector
    /// </summary>
    /// <param name="connector">Data connector</param>
    public static async Task RevokeTokenAsync(AzureBlobStorageDataConnector connector)
    {
        // The authenticator is disposed once revocation finishes.
        using var azureInteractiveAuthenticator = BuildFrom(connector);
        await azureInteractiveAuthenticator.RevokeTokenAsync();
    }

    /// <summary>
    /// Builds <see cref="AzureInteractiveAuthenticator"/> authenticator from data connector settings
    /// </summary>
    public static AzureInteractiveAuthenticator BuildFrom(AzureBlobStorageDataConnector dataConnector)
    {
        if (dataConnector == null)
        {
            throw new System.ArgumentNullException(nameof(dataConnector));
        }

        var scopes = ResolveScopes(dataConnector.Scopes);
        var tenant = ResolveTenant(dataConnector.Tenant);

        // The broker is built from the connector and the stored MSAL string is set on the
        // authenticator, so revocation acts on the connector's own token.
        var authenticator = new AzureInteractiveAuthenticator(dataConnector.ClientId, tenant, scopes,
            new MsalMutableStateBroker(dataConnector))
        {
            MsalString = dataConnector.MsalString
        };

        return authenticator;
    }

    /// <summary>
    /// Resets <paramref name="tenant"/> default value if it's null or empty
    /// </summary>
    /// <param name="tenant">Tenant.</param>
    private static string ResolveTenant(string tenant)
    {
        // Blank, empty or null tenants fall back to the common tenant.
        return string.IsNullOrWhiteSpace(tenant)
            ? AzureAdConstants.DefaultTenant
            : tenant;
    }

    /// <summary>
    /// Resets <paramref name="scopes"/> default value if it's null or empty
    /// </summary>
    /// <param name="scopes">Scopes.</param>
    private static string[] ResolveScopes(string[] scopes)
    {
        // A null or empty scope array falls back to the single read-write store scope.
        return scopes?.Length > 0
            ? scopes
            : [AzureAdConstants.Scopes.Storage.Impersonate];
    }
}
