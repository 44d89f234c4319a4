/*
 * Obtains app-only access tokens through an MSAL confidential client that is built from a client
 * id and secret and uses the client-credentials flow against the tenant's public-cloud authority.
 * GetAccessTokenAsync first asks the shared state broker for a stored token and only requests a
 * new one when the broker returns none. RefreshAccessTokenAsync always forces a new token, and
 * AuthorizeAsync requests one directly. Every newly acquired token is written back to the broker.
 */
#nullable enable

using Microsoft.Identity.Client;

namespace Morph.DataDrivers.Common.Azure;

public class AzureAppSecretAuthenticator : AzureAuthenticator<IConfidentialClientApplication>
{
    private readonly string ClientId;
    private readonly string Secret;
    private readonly string Tenant;

    /// <summary>
    /// Initial and maximum count of one, so GetAccessTokenAsync and RefreshAccessTokenAsync on the
    /// same instance never acquire or store tokens at the same time.
    /// </summary>
    private readonly SemaphoreSlim TokenAcquisitionSemaphore = new(1, 1);
    private readonly TimeSpan AccessTokenExpiryMargin = TimeSpan.FromMinutes(5);

    public AzureAppSecretAuthenticator(string clientId, string secret, string tenant, string[] scopes, AzureMutableStateBrokerBase? mutableStateBroker = null) : base(mutableStateBroker, scopes)
    {
        ClientId = clientId;
        Secret = secret;
        Tenant = tenant;
    }

    /// <summary>
    /// Example: at 12:00 UTC, the five-minute margin makes this return 11:55 UTC, which is passed
    /// to the broker as notBefore.
    /// </summary>
    private DateTime GetMinValidTime()
    {
        return DateTime.UtcNow - AccessTokenExpiryMargin;
    }

    protected override IConfidentialClientApplication CreateClientApplication()
    {
        return ConfidentialClientApplicationBuilder
            .Create(ClientId)
            .WithClientSecret(Secret)
            .Build();
    }

    public async Task<string> AuthorizeAsync(CancellationToken cancellationToken)
    {
        var tkn = await GetAccessTokenAsyncCore(ClientApplication.Value, cancellationToken);
        // Only a non-blank token is written to the broker, but the token is returned either way.
        if (!String.IsNullOrWhiteSpace(tkn))
            await MutableStateBroker.SetAccessTokenAsync(tkn, false, cancellationToken: cancellationToken);
        return tkn;
    }

    protected override async Task<string> GetAccessTokenAsyncCore(IConfidentialClientApplication app, CancellationToken cancellationToken)
    {
        // Client-credentials request for Scopes against the public-cloud authority for Tenant,
        // with authority validation turned on.
        var result = await app
            .AcquireTokenForClient(Scopes)
            .WithAuthority(AzureCloudInstance.AzurePublic, Tenant, true)
            .ExecuteAsync(cancellationToken);
        return result.AccessToken;
    }

    protected override async Task<string> AcquireTokenForceRefreshAsyncCore(IConfidentialClientApplication app, CancellationToken cancellationToken)
    {
        // Same request as GetAccessTokenAsyncCore, except that WithForceRefresh(true) makes MSAL
        // skip its token cache and go to the authority.
        var result = await app
            .AcquireTokenForClient(Scopes)
            .WithAuthority(AzureCloudInstance.AzurePublic, Tenant, true)
            .WithForceRefresh(true)
            .ExecuteAsync(cancellationToken);
        return result.AccessToken;
    }

    public override async Task<string> RefreshAccessTokenAsync(CancellationToken cancellationToken)
    {
        var app = ClientApplication.Value;
        // The wait comes before the try, so Release in finally runs only after a successful wait;
        // a cancelled wait throws without releasing.
        await TokenAcquisitionSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var tkn = await AcquireTokenForceRefreshAsyncCore(app, cancellationToken);
            await MutableStateBroker.SetAccessTokenAsync(tkn, false, cancellationToken: cancellationToken);
            return tkn;
        }
        finally
        {
            TokenAcquisitionSemaphore.Release();
        }
    }

    public override async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
    {
        var app = ClientApplication.Value;
        await TokenAcquisitionSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Prefer value stored by external infrastructure
            var tknStored = await MutableStateBroker.GetAccessTokenAsync(false, notBefore: GetMinValidTime(), cancellationToken: cancellationToken);
            // A null or empty stored value falls through to a fresh acquisition, and that result
            // is stored for later callers.
            if (!String.IsNullOrEmpty(tknStored))
                return tknStored;

            var tkn = await GetAccessTokenAsyncCore(app, cancellationToken);
            await MutableStateBroker.SetAccessTokenAsync(tkn, false, cancellationToken: cancellationToken);
            return tkn;
        }
        finally
        {
            TokenAcquisitionSemaphore.Release();
        }
    }

}
