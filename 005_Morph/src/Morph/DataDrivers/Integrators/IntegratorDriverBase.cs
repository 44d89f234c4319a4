/*
 * Base class for drivers that read JSON from HTTP APIs. A GET first waits on the injected
 * throttle. It then sends the request through one shared HttpClient, adding a bearer token when
 * the connector uses OAuth2. Subclasses get hooks to read the response headers and to react to
 * failed responses, and the JSON body is streamed into a caller-supplied handler. A registry of
 * mappings keyed by entity code is kept alongside, and Dispose releases the HttpClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.OAuth2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Morph.CSContracts.RateLimiting;
using Morph.DataDrivers.Common.Mapping;
using Morph.DataDrivers.OAuth2;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// Base class for HTTP integration drivers
    /// </summary>
    public abstract class IntegratorDriverBase : IDisposable
    {
        /// <summary>
        /// Created in the constructor and disposed by Dispose(true); every request from this driver
        /// goes through this one client.
        /// </summary>
        private readonly HttpClient httpClient;
        /// <summary>
        /// Left unset by this class; if it is an IOAuth2DataConnector with IsOAuth2AuthType true,
        /// requests carry a bearer token, otherwise they are sent as they are.
        /// </summary>
        protected DataConnectorBase Connector;
        private readonly IThrottle throttle;
        private readonly IntegratorErrorService errorService;
        /// <summary>
        /// Keyed by the entity code object, so the key type's equality decides which mapping is
        /// found.
        /// </summary>
        private readonly Dictionary<Object, MappingBase> mappings=new Dictionary<object, MappingBase>();
        
        protected IntegratorDriverBase(IThrottle throttle, IntegratorErrorService errorService)
        {
            httpClient = new HttpClient();
            this.errorService = errorService;
            this.throttle = throttle;
        }
        protected IThrottle RateThrottle => throttle;
        
        protected IntegratorErrorService ErrorService => errorService;

        public abstract Task CheckConnection(CancellationToken cancellationToken);
        
        /// <summary>
        /// Deserializes the whole body into TEntity with a default JsonSerializer, so no custom
        /// settings or converters apply.
        /// </summary>
        internal virtual async Task<TEntity> GetEntityAsync<TEntity>(string uri, CancellationToken token)
        {
            return await GetInternal(async (jsonReader, handlerToken) =>
                {
                    var serializer = new JsonSerializer();
                    var result = serializer.Deserialize<TEntity>(jsonReader);
                    return result;

                }, uri, token);
        }

        /// <summary>
        /// Gets a JSON object from an API that supports this.
        /// </summary>
        protected async Task<TResult> GetInternal<TResult>(
            Func<JsonTextReader, CancellationToken, Task<TResult>>
                handler, 
            string uri,
            CancellationToken token)
        {
            
            // A null uri is rejected before the throttle is awaited or any request is built.
            if (uri == null) throw new ArgumentNullException(nameof(uri));

            // The throttle is awaited once per call, even when the OAuth2 path resends the request
            // after a 401.
            await WaitForRateThrottle(token).ConfigureAwait(false);
            var request = new HttpRequestMessage(HttpMethod.Get, uri);

            // Because the body is streamed (ResponseHeadersRead), the handler must finish inside
            // this using block, before the response and its stream are disposed.
            using (var response = await SendHttpRequestWithOAuthToken(request, token).ConfigureAwait(false))
            {
                // The header hook runs before the status check, so subclasses see headers on
                // failed responses too.
                await OnHeadersRead(response.Headers, token).ConfigureAwait(false);
                
                // The default HandleNonSuccess throws; an override that returns normally lets a
                // failed response fall through to body handling.
                if (!response.IsSuccessStatusCode)
                {
                    HandleNonSuccess(response);
                }
                
                // Only an exact media type of application/json is read as JSON; charset parameters
                // are separate and do not matter, but types such as application/problem+json take
                // the non-JSON branch.
                if (response.Content is not null && response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    var content = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                    using var sr = new StreamReader(content);
                    using var jsonReader = new JsonTextReader(sr);
                    try
                    {
                        var result = await handler(jsonReader, token);
                        return result;
                    }
                    catch (JsonReaderException)
                    {
                        // Any JsonReaderException raised while the handler reads, including
                        // malformed JSON, is replaced by this exception without keeping the
                        // original as the inner exception.
                        throw new Exception("API returns JSON-format content, however, the response cannot be de-compressed.");
                    }
                }
                if (response.Content is not null)
                {
                    throw new Exception("API returns non-JSON content, would you like to use a GET Asset Operation?");
                }
                // Reached only when the response has no Content at all.
                throw new ApiException(
                    (int?) response.StatusCode,
                    "API response returned no content.");
            }
        }

        protected virtual Task OnHeadersRead(HttpResponseHeaders responseHeaders, CancellationToken token)
        {
            return Task.CompletedTask;
        }
        /// <summary>
        /// Overridable so subclasses can turn error responses into their own exceptions; the
        /// default throws HttpRequestException.
        /// </summary>
        protected virtual void HandleNonSuccess(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        ///     Implementation of the dispose pattern without finalization.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                httpClient?.Dispose();
            }
        }
        /// <summary>
        /// Creates a mapping for a given entity code
        /// </summary>
        /// <param name="entityCode">Entity code to map</param>
        /// <returns>Builder to configure the mapping</returns>
        protected MappingBuilder MapEntityCode(Object entityCode)
        {
            return new MappingBuilder(entityCode, this);
        }
        
        /// <summary>
        /// Retrieves a mapping for a given entity code
        /// </summary>
        /// <param name="entityCode">Entity code to retrieve mapping for</param>
        /// <returns>The mapping or null if not found</returns>
        protected MappingBase GetMappingForCode(Object entityCode)
        {
            // Returns null for an unknown code; a null key makes Dictionary throw
            // ArgumentNullException.
            return mappings.TryGetValue(entityCode, out var mapping) ? mapping : null;
        }
        
        public void RegisterMapping(Object entityCode, MappingBase mapping)
        {
            // The indexer replaces any mapping already held for the same code instead of throwing
            // on duplicates.
            mappings[entityCode] = mapping;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        private async Task WaitForRateThrottle(CancellationToken token)
        {
            await RateThrottle.WaitAsync(token).ConfigureAwait(false);
        }
        private async Task<HttpResponseMessage> SendHttpRequestWithOAuthToken(HttpRequestMessage request, CancellationToken token)
        {
            if (Connector is not IOAuth2DataConnector
                {
                    IsOAuth2AuthType: true
                } oAuth2Connector)
            {
                return await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token)
                    .ConfigureAwait(false);
            }
            
            var oAuth2Refresher = new OAuth2Refresher(oAuth2Connector);
            // Takes the session token, allowing a cached one.
            var token1 = await oAuth2Connector.GetSessionToken(allowCache: true, token);
            OAuth2SessionResult result;
            // Refreshes up front when there is no access token or the token reports it needs
            // refreshing; a failed refresh becomes a 401 ApiException.
            if (token1.AccessToken == null || token1.IsTokenRefreshRequired())
            {
                result = await oAuth2Refresher.ObtainAccessTokenAsync(token1, token);

                if (result is OAuth2SessionResult.Error error1)
                {
                    throw new ApiException((int)HttpStatusCode.Unauthorized, error1.Message);
                }
                token1 = ((OAuth2SessionResult.Ok)result).OAuth2Session;
            }

            HttpResponseMessage response = await SendWithTokenAsync(token1, request);
            // Only one retry is made: after a 401 the token is refreshed once and the request is
            // resent, and if that second try also returns 401, the response goes back to the
            // caller unchanged.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Disposes the first 401 response before the resend, because the caller never sees
                // it.
                using (response)
                {
                    result = await oAuth2Refresher.ObtainAccessTokenAsync(token1, token);
                    if (result is OAuth2SessionResult.Error error2)
                    {
                        throw new ApiException((int)HttpStatusCode.Unauthorized, error2.Message);
                    }

                    token1 = ((OAuth2SessionResult.Ok)result).OAuth2Session;
                }

                // HttpClient will not send the same request message twice, so a new message is
                // built. Only the method, URI and options are carried over, and SendWithTokenAsync
                // sets the bearer header again.
                var clone = new HttpRequestMessage(request.Method, request.RequestUri);

                // Copy Options (if you use them)
                IDictionary<string, object> opts = clone.Options; // same as clone.Properties
                foreach (var opt in request.Options)
                    opts[opt.Key] = opt.Value;
                // Requests with a body are not resent; they throw here instead.
                if (request.Content != null)
                {
                    throw new Exception("We need to see a test-case to see how we can handle retriable requests that need re-upload their payloads.");
                }
                request.Dispose();
                response = await SendWithTokenAsync(token1, clone);
            }

            return response;

            // Uses the outer method's cancellation token and sets the Authorization header on the
            // given message before sending it with ResponseHeadersRead.
            async Task<HttpResponseMessage> SendWithTokenAsync(OAuth2SessionToken oAuth2Session, HttpRequestMessage message)
            {
                // A null session, or one without an access token, throws rather than sending a
                // request without authorization.
                if (oAuth2Session?.AccessToken == null)
                {
                    throw new Exception("OAuth2 Session token has no token to set");
                }
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", oAuth2Session.AccessToken);
                return await httpClient.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token)
                    .ConfigureAwait(false);
            }
        }
    }
}
