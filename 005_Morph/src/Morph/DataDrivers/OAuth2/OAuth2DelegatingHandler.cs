using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.OAuth2;

#nullable enable

namespace Morph.DataDrivers.OAuth2;

/// <summary>
/// Represents an HTTP message handler that implements OAuth 2.0 authentication.
/// </summary>
public class OAuth2DelegatingHandler : DelegatingHandler
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="OAuth2DelegatingHandler"/> class with a specified token provider
    /// and optional OAuth 2.0 configuration.
    /// </summary>
    /// <param name="tokenRefresher">
    /// An instance of <see cref="IOAuth2TokenRefresher"/> used to provide OAuth 2.0 tokens.
    /// </param>
    /// <param name="dataConnector">
    /// An instance of <see cref="IOAuth2DataConnector"/> which presumably contains configuration for data connection.
    /// </param>
    /// <param name="innerHandler">
    /// The inner <see cref="HttpMessageHandler"/> for this handler.
    /// </param>
    public OAuth2DelegatingHandler(
        IOAuth2TokenRefresher tokenRefresher,
        IOAuth2DataConnector dataConnector,
        HttpMessageHandler innerHandler = null)
    {
        this.dataConnector = dataConnector ?? throw new ArgumentNullException(nameof(dataConnector));
        this.tokenRefresher = tokenRefresher ?? throw new ArgumentNullException(nameof(tokenRefresher));
        // Without a supplied handler, InnerHandler must be assigned elsewhere before the first
        // send.
        if (innerHandler != null)
            InnerHandler = innerHandler;
    }

    #endregion
    #region Methods

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (disposed)
            throw new ObjectDisposedException(nameof(OAuth2DelegatingHandler));
        var session = await dataConnector.GetSessionToken(true, cancellationToken);
        // A token that is null, blank or due for refresh is renewed before the first send, so the
        // server is not asked with a token already known to be unusable.
        if (session?.AccessToken == null || TextExtensions.IsBlank(session.AccessToken) || session.IsTokenRefreshRequired())
        {
            var success = false;
            (session, success) = await RefreshToken(session, cancellationToken);
            // A failed refresh produces a synthetic 401 tied to the request, without reaching the
            // network.
            if (!success)
                return new(HttpStatusCode.Unauthorized) { RequestMessage = request };
        }

        request.Headers.Authorization = new AuthenticationHeaderValue(OAuth2Constants.Bearer, session.AccessToken);

        var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.StatusCode != HttpStatusCode.Unauthorized)
            return response;

        // Access token is invalid or expired. Refresh the token and retry.
        bool retrySuccessInfo;
        (session, retrySuccessInfo) = await RefreshToken(session, cancellationToken);
        if (!retrySuccessInfo)
            return response;

        // The first 401 response is released only once a new token is in hand; if refresh fails,
        // that response is returned to the caller undisposed, so it must stay alive.
        response.Dispose();

        request.Headers.Authorization = new AuthenticationHeaderValue(OAuth2Constants.Bearer, session.AccessToken);
        // The same request object is sent a second time with the refreshed header; a second 401 is
        // returned as is, so at most one retry happens per call.
        return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && !disposed)
        {
            // The flag is set before disposing the refresher so repeated Dispose calls skip it and
            // later sends throw.
            disposed = true;
            tokenRefresher.Dispose();
            tokenRefresher = null;
        }

        base.Dispose(disposing);
    }

    private async Task<(OAuth2SessionToken AccessToken, bool IsSuccess)> RefreshToken(
        OAuth2SessionToken session,
        CancellationToken cancellationToken)
    {
        var result = await tokenRefresher.ObtainAccessTokenAsync(session, cancellationToken).ConfigureAwait(false);
        // Any result other than Ok, including null, counts as failure and yields a null session.
        return result is OAuth2SessionResult.Ok okResult ? (okResult.OAuth2Session, true) : (null, false);
    }

    #endregion
    #region Fields

    private IOAuth2TokenRefresher tokenRefresher;
    private readonly IOAuth2DataConnector dataConnector;
    private bool disposed;

    #endregion
}
