using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.OAuth2;

namespace Morph.DataDrivers.OAuth2;

/// <summary>
/// Refreshes the access token of an OAuth2 connector and stores the new session token in the connector.
/// A client-credentials connector gets a new token by that grant; any other needs the session's refresh token.
/// </summary>
public sealed class OAuth2Refresher : IOAuth2TokenRefresher
{
    private readonly IOAuth2DataConnector connector;
    // One refresh at a time, so parallel requests through one handler do not spend the same refresh token twice.
    private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
    private bool disposed;

    public OAuth2Refresher(IOAuth2DataConnector connector)
    {
        this.connector = connector ?? throw new ArgumentNullException(nameof(connector));
    }

    public async Task<OAuth2SessionResult> ObtainAccessTokenAsync(OAuth2SessionToken session, CancellationToken cancellationToken)
    {
        if (disposed)
            throw new ObjectDisposedException(nameof(OAuth2Refresher));

        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var configuration = connector.OAuth2Configuration;
            var service = new OAuth2SessionService(configuration, connector.BuildOAuth2ClientConfiguration());

            OAuth2SessionResult result;
            if (configuration.OAuth2FlowType == OAuth2FlowType.ClientCredentials)
            {
                result = await service.ClientCredentialsTokenAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                if (session == null || string.IsNullOrWhiteSpace(session.RefreshToken))
                    return new OAuth2SessionResult.Error("No refresh token: the connector has to be authorized again");

                result = await service.RefreshTokenAsync(session.RefreshToken, null, session, cancellationToken).ConfigureAwait(false);
            }

            if (result is OAuth2SessionResult.Ok ok)
                await connector.SaveSessionTokenAsync(ok.OAuth2Session, cancellationToken).ConfigureAwait(false);

            return result;
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>A handler that signs each request with the connector's token and refreshes it through this refresher.</summary>
    public DelegatingHandler BuildHttpMessageHandler(HttpMessageHandler innerHandler)
    {
        return new OAuth2DelegatingHandler(this, connector, innerHandler);
    }

    public void Dispose()
    {
        if (disposed)
            return;
        disposed = true;
        gate.Dispose();
    }
}
