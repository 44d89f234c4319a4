/*
 * Obtains Microsoft Entra tokens for Microsoft Graph through MSAL. There are three calls: a
 * sign-in URL and an authorization-code exchange for the delegated user flow, and a
 * client-credentials token for the app-only flow. Each public method validates the credentials,
 * builds a new confidential client from them, and passes failures through MapException. Because
 * the client is built per call, no client instance is shared between calls.
 */
using System;
using System.Collections.Generic;
using Morph.Server.BusinessLogic.Authentication.Entra;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Morph.CSContracts.DataConnectors;

namespace Morph.Server.BusinessLogic.Clients.Graph;

public class GraphAuthenticator : IGraphAuthenticator
{
    /// <summary>
    /// Builds an MSAL confidential client for the public Azure cloud. It uses the client and tenant
    /// GUIDs in hyphenated "D" format, the client secret, and the redirect URL taken from the
    /// credentials.
    /// </summary>
    private static IConfidentialClientApplication BuildApp(EntraCredentials credentials)
    {
        var optionsBuilder = ConfidentialClientApplicationBuilder.Create(credentials.ClientId.ToString("D"))
            .WithAuthority(AzureCloudInstance.AzurePublic, tenant: credentials.TenantId.ToString("D"), validateAuthority: true)
            .WithClientSecret(credentials.ClientSecret)
            .WithRedirectUri(credentials.GetRedirectUrl());

        return optionsBuilder.Build();
    }

    /// <summary>
    /// The state value goes into the URL as an extra query parameter, so the later callback can be
    /// matched to this request. Only exceptions thrown before the task is returned reach
    /// MapException, because the task is returned without being awaited.
    /// </summary>
    public Task<Uri> GetUserSignInUrlAsync(EntraCredentials credentials, string state, CancellationToken cancellationToken)
    {
        try
        {
            credentials.ValidateIsComplete();
            var app = BuildApp(credentials);
            return app.GetAuthorizationRequestUrl(UserScopes)
                .WithExtraQueryParameters(new Dictionary<string, string>()
                {
                    {"state", state}
                })
                .ExecuteAsync(cancellationToken);
        }
        catch (Exception e)
        {
            throw MapException(e);
        }
    }

    /// <summary>
    /// Exchanges the authorization code from the sign-in redirect for a token with the user scopes,
    /// and returns just the access token string.
    /// </summary>
    public async Task<string> GetUserTokenAsync(EntraCredentials credentials, string code, CancellationToken cancellationToken)
    {
        try
        {
            credentials.ValidateIsComplete();
            var app = BuildApp(credentials);
            var result = await app.AcquireTokenByAuthorizationCode(UserScopes, code).ExecuteAsync(cancellationToken);
            return result.AccessToken;
        }
        catch (Exception e)
        {
            throw MapException(e);
        }
    }

    /// <summary>
    /// Acquires an app-only token through the client-credentials grant for the Graph default scope;
    /// no user or authorization code is involved.
    /// </summary>
    public async Task<string> GetClientTokenAsync(EntraCredentials credentials, CancellationToken cancellationToken)
    {
        try
        {
            credentials.ValidateIsComplete();
            var app = BuildApp(credentials);
            var result = await app.AcquireTokenForClient(ClientScopes).ExecuteAsync(cancellationToken);
            return result.AccessToken;
        }
        catch (Exception e)
        {
            throw MapException(e);
        }
    }

    /// <summary>
    /// Only an MSAL invalid_client error is wrapped, in a generic Exception with a readable hint
    /// and the original kept as the inner exception. Every other exception comes back unchanged for
    /// the caller to rethrow.
    /// </summary>
    private static Exception MapException(Exception exception)
    {
        if (exception is MsalException { ErrorCode: "invalid_client" } x)
        {
            return new Exception(
                "Invalid client ID, secret, or tenant ID. Please ensure that the secret has not expired.", x);
        }

        return exception;
    }

    /// <summary>
    /// The client-credentials flow asks for the resource's .default scope, while the user flow asks
    /// for a named delegated scope.
    /// </summary>
    private static readonly string[] ClientScopes = [AzureAdConstants.Scopes.Graph.AsUrl.Default];
    private static readonly string[] UserScopes = [AzureAdConstants.Scopes.Graph.AsUrl.UserRead];
}
