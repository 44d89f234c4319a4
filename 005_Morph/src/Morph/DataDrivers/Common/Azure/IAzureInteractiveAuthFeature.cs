namespace Morph.DataDrivers.Common.Azure;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Separate from the silent authenticator because this path may prompt the user to sign in.
/// </summary>
public interface IAzureInteractiveAuthFeature
{
    /// <summary>
    /// It is required that IAzureAuthenticator could obtain access to the related Tenant Ids using silent authentication
    /// or after consent with non-interactive authentication. If not, the user would be prompted to log in with AAD org account.
    /// Note it is only applicable to Azure AD authentication with MSAL.
    /// </summary>
    /// <returns>Resulting Azure auth tokens for the requested resource</returns>
    Task<AzureAuthResultWithMsal> AuthenticateInteractiveAsync(string clientId, string tenant,
        string[] scopes, CancellationToken cancellationToken);
}
