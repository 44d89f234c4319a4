/*
 * Talks to Microsoft Entra through MSAL. It builds a confidential client app from stored
 * credentials and uses it to produce the browser sign-in URL, to redeem the returned authorization
 * code for a user access token, or to get an app-only token for the client itself. Each public
 * method validates the credentials first, builds its own app, and passes any exception through
 * MapException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Morph.CSContracts.DataConnectors;

namespace Morph.Server.BusinessLogic.Authentication.Entra;

public class EntraAuthenticator : IEntraAuthenticator
{
    /// <summary>
    /// App-only tokens ask for the Graph default scope; the sign-in URL and the code redemption
    /// share UserScopes, so the code is redeemed for the scope it was requested with.
    /// </summary>
    private static readonly string[] ClientScopes = [AzureAdConstants.Scopes.Graph.AsUrl.Default];
    private static readonly string[] UserScopes = [AzureAdConstants.Scopes.Graph.AsUrl.UserRead];

    /// <summary>
    /// A new app is built on every call, so MSAL's per-instance token cache does not carry over
    /// between calls. The tenant Guid is written in the hyphenated D form, and the redirect URI
    /// comes from GetRedirectUrl.
    /// </summary>
    private static IConfidentialClientApplication BuildApp(EntraCredentials credentials)
    {
        return ConfidentialClientApplicationBuilder
            .Create($"{credentials.ClientId:D}")
            .WithAuthority(AzureCloudInstance.AzurePublic, $"{credentials.TenantId:D}")
            .WithClientSecret(credentials.ClientSecret)
            .WithRedirectUri(credentials.GetRedirectUrl())
            .Build();
    }

    public Task<Uri> GetUserSignInUrlAsync(EntraCredentials credentials, string state, CancellationToken cancellationToken)
    {
        try
        {
            credentials.ValidateIsComplete();

            return BuildApp(credentials)
                .GetAuthorizationRequestUrl(UserScopes)
                .WithExtraQueryParameters(
                    new Dictionary<string, string>
                    {
                        { "state", state }
                    })
                .ExecuteAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            throw MapException(ex);
        }
    }

    public async Task<string> GetUserTokenAsync(EntraCredentials credentials, string code, CancellationToken cancellationToken)
    {
        try
        {
            credentials.ValidateIsComplete();

            var app = BuildApp(credentials);
            var authenticationResult = await app
                .AcquireTokenByAuthorizationCode(UserScopes, code)
                .ExecuteAsync(cancellationToken);

            return authenticationResult.AccessToken;
        }
        catch (Exception ex)
        {
            throw MapException(ex);
        }
    }

    public async Task<string> GetClientTokenAsync(EntraCredentials credentials, CancellationToken cancellationToken)
    {
        try
        {
            credentials.ValidateIsComplete();

            var app = BuildApp(credentials);
            var authenticationResult = await app
                .AcquireTokenForClient(ClientScopes)
                .ExecuteAsync(cancellationToken);

            return authenticationResult.AccessToken;
        }
        catch (Exception ex)
        {
            throw MapException(ex);
        }
    }

    private static Exception MapException(Exception exception)
    {
        // Only MSAL's invalid_client error is wrapped with a readable hint, and the original is
        // kept as the inner exception; every other exception is returned unchanged.
        if (exception is MsalException msalException and { ErrorCode: "invalid_client" })
        {
            return new Exception(
                "Invalid client ID, secret, or tenant ID. Please ensure that the secret has not expired.",
                msalException);
        }

        return exception;
    }
}
