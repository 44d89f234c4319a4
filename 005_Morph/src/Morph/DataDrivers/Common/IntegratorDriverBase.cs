/*
 * Base for drivers that fetch JSON over HTTP. Each GET waits on the injected throttle, sends the
 * request, passes the headers to a subclass hook, lets the subclass react to a failure status, and
 * then streams a JSON body into a caller-supplied handler. Get deserializes into a typed entity
 * and GetJToken loads a token tree, both through GetInternal. The driver also keeps mappings keyed
 * by entity code, stored through RegisterMapping and read back with GetMappingForCode, and it
 * releases its own HttpClient on Dispose.
 */
using Morph.DataDrivers.Common.Mapping;
using Morph.DataDrivers.Common.Throttle;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Common
{
    public abstract class IntegratorDriverBase : IDisposable
    {
        /// <summary>
        /// One HttpClient per driver instance, created in the constructor and disposed together
        /// with the driver.
        /// </summary>
        private readonly HttpClient httpClient;
        /// <summary>
        /// Keys use the default equality of the entity code objects, and a later registration for
        /// the same code replaces the earlier one.
        /// </summary>
        private readonly Dictionary<object, MappingBase> mappingDictionary;
        private readonly IThrottle throttle;
        private readonly IntegratorErrorService errorService;

        protected IntegratorDriverBase(IThrottle throttle, IntegratorErrorService errorService)
        {
            this.httpClient = new HttpClient();
            this.mappingDictionary = new Dictionary<object, MappingBase>();
            this.errorService = errorService;
            this.throttle = throttle;

        }
        protected IThrottle RateThrottle => throttle;

        protected IntegratorErrorService ErrorService => errorService;

        public abstract Task CheckConnection(CancellationToken cancellationToken);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal virtual async Task<TEntity> Get<TEntity>(
            string uri,
            CancellationToken cancellationToken)
        {
            // A new JsonSerializer with default settings is made for each call, and its result is
            // wrapped in a completed task to fit the handler signature.
            return await GetInternal((reader, token) =>
            {
                var serializer = new JsonSerializer();

                return Task.FromResult(serializer.Deserialize<TEntity>(reader));
            }, uri, cancellationToken);
        }

        internal async Task<JToken> GetJToken(
            string uri,
            CancellationToken cancellationToken)
        {
            return await GetInternal(JToken.LoadAsync, uri, cancellationToken);
        }

        protected async Task<TResult> GetInternal<TResult>(
            Func<JsonTextReader, CancellationToken, Task<TResult>> handler,
            string uri,
            CancellationToken token)
        {

            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            // The throttle wait comes before the request is built, so the rate limit applies to
            // every GET made through this method.
            await WaitForThrottle(token).ConfigureAwait(false);

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, uri);

            // ResponseHeadersRead returns as soon as the headers arrive, so the body can be
            // streamed into the reader rather than buffered. The response is disposed when the
            // method exits.
            using var response = await this.httpClient.SendAsync(
            requestMessage,
            HttpCompletionOption.ResponseHeadersRead,
            token).ConfigureAwait(false);

            // Headers reach OnHeadersRead before the status check, so overrides see them for
            // failed responses as well.
            await OnHeadersRead(response.Headers, token).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // The default implementation throws through EnsureSuccessStatusCode. An override
                // that returns without throwing lets a failed response go on into body parsing.
                HandleNonSuccess(response);
            }

            // Only an exact application/json media type is parsed; any other type, or a missing
            // Content-Type, falls through to the errors below.
            if (response.Content != null && response.Content.Headers.ContentType?.MediaType == @"application/json")
            {
                var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

                using var streamReader = new StreamReader(stream);

                try
                {
                    using var reader = new JsonTextReader(streamReader);

                    // The handler is awaited inside the using scopes, so it reads the stream
                    // before the readers are disposed. A JsonReaderException it raises is replaced
                    // by a plain Exception with a format message.
                    return await handler(reader, token);
                }
                catch (JsonReaderException)
                {
                    throw new Exception("Error while trying to read response. Response is not in the expected format.");
                }
            }

            // Null content throws an ApiException that carries the HTTP status code, whereas
            // non-JSON content throws a plain Exception without one.
            if (response.Content == null)
            {
                throw new ApiException("Error occurred while reading response. (response.Content == null).",
                    (int)response.StatusCode);
            }

            throw new Exception(
                "Error occurred while reading response. Response is not in the expected format.");
        }

        private async Task WaitForThrottle(CancellationToken token)
        {
            await RateThrottle.WaitAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// The default does nothing; subclasses override it to inspect response headers.
        /// </summary>
        protected virtual async Task OnHeadersRead(HttpResponseHeaders responseHeaders, CancellationToken token)
        {
            await Task.CompletedTask;
        }
        protected virtual void HandleNonSuccess(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Only the managed HttpClient is released, and a call with disposing false does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                httpClient?.Dispose();
            }
        }

        protected MappingBuilder MapEntityCode(object entityCode)
        {
            return new MappingBuilder(entityCode, this);
        }

        /// <summary>
        /// Returns null rather than throwing when no mapping has been registered for the code.
        /// </summary>
        protected MappingBase GetMappingForCode(object entityCode)
        {
            if (this.mappingDictionary.TryGetValue(entityCode, out var mapping))
            {
                return mapping;
            }

            return null;
        }

        public void RegisterMapping(
            object entityCode,
            MappingBase mapping)
        {
            this.mappingDictionary[entityCode] = mapping;
        }
    }
}
