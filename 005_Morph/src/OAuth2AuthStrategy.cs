/*
 * Sends integrator HTTP requests with an OAuth2 bearer token taken from the connector's session,
 * and first obtains a fresh token when the session has none or needs a refresh. Send drives the
 * flow and builds a new request message for every attempt, which CreateAuthorizedRequest signs. On
 * a 401 answer it gets a new token from RetrieveNewAccessToken and tries again, then once more
 * with a session re-read from the connector. RetrieveNewAccessToken repeats the refresher call up
 * to the configured retry count with backoff, stopping early on success or on either of two error
 * codes.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.OAuth2;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.OAuth2;

/// <summary>
/// Strategy for obtaining authorized HTTP requests using the existing OAuth2.0 implementation.
/// </summary>
internal sealed class OAuth2AuthStrategy : AuthStrategy, IOAuthConfigBuilder
{
    private readonly IOAuth2DataConnector integrator;
    /// <summary>
    /// This is the number of refresher calls per token retrieval. With 0 or less the loop never
    /// runs and the preset server_error result comes back, which Send turns into an ApiException
    /// 401.
    /// </summary>
    private int accessTokenRetryCount = 1;
    private readonly Random rng = new Random();

    public OAuth2AuthStrategy(IOAuth2DataConnector integrator)
    {
        this.integrator = integrator;
    }

    public IOAuth2DataConnector GetConnector()
    {
        return integrator;
    }

    public int GetAccessTokenRetries()
    {
        return accessTokenRetryCount;
    }

    public void SetAccessTokenRetries(int retryCount)
    {
        accessTokenRetryCount = retryCount;
    }

    public IOAuthConfigBuilder WithAccessTokenResilience(int retryCount)
    {
        SetAccessTokenRetries(retryCount);
        return this;
    }

    public override Task<bool> IsApplicable(
        HttpClient client,
        IntegratorContext context,
        HttpMethod method,
        IntegratorCommandObject cmdObj,
        CancellationToken ct)
    {
        // A missing connector means the strategy does not apply.
        return Task.FromResult(GetConnector()?.IsOAuth2AuthType ?? false);
    }

    private async Task<HttpResponseMessage> CreateAuthorizedRequest(OAuth2SessionToken session, HttpRequestMessage requestMessage, HttpClient client, CancellationToken ct)
    {
        if (session?.AccessToken == null)
        {
            throw new Exception("Something wrong: no access token found");
        }
        requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", session.AccessToken);
        // ResponseHeadersRead returns once headers arrive, so the body is still on the connection
        // and whoever receives the response must dispose it.
        return await client.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
    }

    private async Task<OAuth2SessionResult> RetrieveNewAccessToken(OAuth2Refresher oauth2Refresher, OAuth2SessionToken session, CancellationToken ct)
    {
        // Preset so that a result exists even when the retry count lets no attempt run.
        OAuth2SessionResult result = new OAuth2SessionResult.Error("server_error", null);

        for (int attempt = 0; attempt < GetAccessTokenRetries(); attempt++)
        {
            result = await oauth2Refresher.ObtainAccessTokenAsync(session, ct);

            if (result is OAuth2SessionResult.Ok)
            {
                return result;
            }

            if (result is OAuth2SessionResult.Error error)
            {
                Loggers.Drivers.Error("Failed to obtain access token: {Message}", error.Message);

                string code = error.Code;
                if (code == StringResolver.Lookup(-1523446350) || code == StringResolver.Lookup(-1523446370))
                {
                    // Fatal errors — no sense retrying
                    return result;
                }
            }

            // Results that are neither Ok nor a fatal Error fall through to a retry.
            Loggers.Drivers.Verbose("[Attempt {Attempt}/{Retries}] Retrying after error", attempt + 1, GetAccessTokenRetries());
            // Exponential backoff: 1s, 2s, 4s, 8s, 16s, max 30s
            int baseDelayMs = Math.Min(30000, (int)(1000d * Math.Pow(2d, attempt)));
            int jitterMs = rng.Next(0, 500);  // add up to 500ms jitter to avoid thundering herd
            // The wait also follows the last failed attempt before the loop ends. With the default
            // single attempt, attempt 0 waits 1000 plus 0 to 499 ms before the failure is
            // returned. Cancellation during the wait surfaces as a TaskCanceledException.
            await Task.Delay(baseDelayMs + jitterMs, ct);
        }

        if (result is OAuth2SessionResult.Error failure)
        {
            Loggers.Drivers.Error("Error trying to recv OAuth2 token {Tries} tries, msg: {Message}", GetAccessTokenRetries(), failure.Message);
        }
        return result;
    }

    public override async Task<HttpResponseMessage> Send(
        HttpClient client,
        IntegratorContext context,
        HttpMethod method,
        IntegratorCommandObject cmdObj,
        CancellationToken ct)
    {
        var session = await GetConnector().GetSessionToken(true, ct);
        if (session == null)
        {
            throw new Exception("Something wrong: session is null!");
        }

        // The refresher lives only for this call and is disposed on every exit path, while
        // responses returned from inside stay open for the caller.
        using (var oauth2Refresher = new OAuth2Refresher(GetConnector()))
        {
            if (session.AccessToken == null || session.IsTokenRefreshRequired())
            {
                Loggers.Drivers.Debug("Performing initial access token retrieval..");
                var result = await RetrieveNewAccessToken(oauth2Refresher, session, ct);

                if (result is OAuth2SessionResult.Error error)
                {
                    Loggers.Drivers.Error("Failed to retrieve IC, err msg: " + error.Message);
                    throw new ApiException(401, error.Message);
                }
                session = ((OAuth2SessionResult.Ok)result).OAuth2Session;
            }

            // A fresh request message is built for each send because HttpClient refuses to send
            // the same HttpRequestMessage twice.
            var response = await CreateAuthorizedRequest(session, CreateRequestMessage(context, method, cmdObj), client, ct);

            // A null cmdObj does not compare equal to false, so retry stays allowed. Only an
            // explicit CanRetry of false returns the 401 as it is.
            if (response.StatusCode != HttpStatusCode.Unauthorized || cmdObj?.CanRetry == false)
            {
                return response;
            }

            Loggers.Drivers.Debug("UNAUTHORIZED 401: refreshing the access token..");

            // The first 401 response is disposed when this block exits, whether a later response
            // is returned or an exception is thrown.
            using (response)
            {
                var result = await RetrieveNewAccessToken(oauth2Refresher, session, ct);

                if (result is OAuth2SessionResult.Error error)
                {
                    Loggers.Drivers.Error("Failed to retrieve IC, err msg: " + error.Message);
                    throw new ApiException(401, error.Message);
                }
                session = ((OAuth2SessionResult.Ok)result).OAuth2Session;

                var retriedResponse = await CreateAuthorizedRequest(session, CreateRequestMessage(context, method, cmdObj), client, ct);
                if (retriedResponse.StatusCode != HttpStatusCode.Unauthorized)
                {
                    return retriedResponse;
                }

                retriedResponse.Dispose();

                // After a second 401 the code waits 100 to 499 ms, re-reads the session from the
                // connector and returns the third response whatever its status. A null session at
                // that point makes CreateAuthorizedRequest throw.
                await Task.Delay(rng.Next(100, 500), ct);
                session = await GetConnector().GetSessionToken(false, ct);
                return await CreateAuthorizedRequest(session, CreateRequestMessage(context, method, cmdObj), client, ct);
            }
        }
    }
}
