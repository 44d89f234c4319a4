using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.RateLimiting;
using Morph.DataDrivers.RestApi.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// Sends the requests of an API driver. It is configured once, in order: custom headers and authorization
    /// (<see cref="ForClient"/>, <see cref="ConfigureAuth"/>), concurrency and throttling, the retry strategy,
    /// and the error service (<see cref="WithErrorService"/>, which completes the configuration). Then each
    /// request is built with <see cref="GetRequest(string)"/> and the like and executed.
    /// A failed answer is turned into an <see cref="ApiException"/> by the error service; a request that may be
    /// sent again (by the retry rules and its body) is retried up to the strategy's count.
    /// </summary>
    public sealed partial class IntegratorRequestService :
        IQueryServiceAuthBuilder,
        IQueryServiceThrottleBuilder,
        IQueryServiceFallbackStrategyBuilder,
        IQueryServiceErrorHandlerBuilder,
        IRequestBuilder
    {
        private static readonly HashSet<int> TransientStatusCodes = new HashSet<int> { 408, 429, 500, 502, 503, 504 };

        private readonly HttpClient httpClient;
        private readonly Dictionary<string, string> customHeaders = new Dictionary<string, string>();
        private IntegratorContext.CustomHeaderGenerator customHeaderGenerator;
        private AuthBuilder authBuilder;
        private SemaphoreSlim concurrencyLimit;
        private IThrottle throttle;
        private Func<HttpResponseHeaders, Task> throttleFilter;
        private Func<ApiException, IntegratorRequest, bool?> canRetryHeuristics;
        private bool skipDefaultCanRetryHeuristics;
        private Func<int, ApiException, HttpResponseHeaders, int> retryDelaySelector = (_, _, _) => 0;
        private int maxRetryCount;
        private Func<HttpResponseMessage, bool> isError;
        private IntegratorErrorService errorService;

        private IntegratorRequestService(HttpClient httpClient)
        {
            this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        public static IQueryServiceAuthBuilder ForClient(HttpClient httpClient)
        {
            return new IntegratorRequestService(httpClient);
        }

        public HttpClient HttpClient => httpClient;

        #region Configuration

        public IQueryServiceAuthBuilder WithCustomRequestHeaders(IntegratorContext.CustomHeaderGenerator func)
        {
            customHeaderGenerator = func ?? throw new ArgumentNullException(nameof(func));
            return this;
        }

        public IQueryServiceAuthBuilder WithCustomRequestHeaders(Dictionary<string, string> headers)
        {
            if (headers == null)
            {
                throw new ArgumentNullException(nameof(headers));
            }
            foreach (var pair in headers)
            {
                customHeaders[pair.Key] = pair.Value;
            }
            return this;
        }

        public IQueryServiceThrottleBuilder ConfigureAuth(Action<IAuthBuilder> configure)
        {
            if (configure == null)
            {
                throw new ArgumentNullException(nameof(configure));
            }
            var builder = new AuthBuilder();
            configure(builder);
            builder.ValidateStrategies();
            authBuilder = builder;
            return this;
        }

        public IQueryServiceThrottleBuilder LimitConcurrency(int maxConcurrency)
        {
            if (maxConcurrency < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxConcurrency));
            }
            concurrencyLimit = new SemaphoreSlim(maxConcurrency, maxConcurrency);
            return this;
        }

        public IQueryServiceFallbackStrategyBuilder NoThrottling()
        {
            throttle = null;
            throttleFilter = null;
            return this;
        }

        public IQueryServiceFallbackStrategyBuilder WithThrottle(IThrottle throttle)
        {
            return WithThrottle(throttle, null);
        }

        public IQueryServiceFallbackStrategyBuilder WithThrottle(IThrottle throttle, Func<HttpResponseHeaders, Task> customThrottleFilter)
        {
            this.throttle = throttle ?? throw new ArgumentNullException(nameof(throttle));
            throttleFilter = customThrottleFilter;
            return this;
        }

        public IQueryServiceFallbackStrategyBuilder WithCustomCanRetryHeuristics(Func<ApiException, IntegratorRequest, bool?> canRetryHeuristics, bool skipDefaultCanRetryHeuristics = false)
        {
            this.canRetryHeuristics = canRetryHeuristics ?? throw new ArgumentNullException(nameof(canRetryHeuristics));
            this.skipDefaultCanRetryHeuristics = skipDefaultCanRetryHeuristics;
            return this;
        }

        /// <summary>Waits as the answer's Retry-After says, or else 1, 2, 4... seconds.</summary>
        public IQueryServiceErrorHandlerBuilder UsingRfc2616RetryStrategy(int maxRetryCount)
        {
            SetRetryCount(maxRetryCount);
            retryDelaySelector = (attempt, _, headers) =>
            {
                var retryAfter = headers?.RetryAfter;
                if (retryAfter?.Delta is TimeSpan delta)
                {
                    return (int)Math.Min(int.MaxValue, Math.Max(0, delta.TotalMilliseconds));
                }
                if (retryAfter?.Date is DateTimeOffset date)
                {
                    return (int)Math.Min(int.MaxValue, Math.Max(0, (date - DateTimeOffset.UtcNow).TotalMilliseconds));
                }
                return 1000 * (1 << Math.Min(attempt - 1, 10));
            };
            return this;
        }

        /// <summary>Waits as many milliseconds as the selector gives for the attempt (1 for the first retry) and its error.</summary>
        public IQueryServiceErrorHandlerBuilder UsingCustomRetryStrategy(Func<int, ApiException, int> timeoutSelector, int maxRetryCount)
        {
            if (timeoutSelector == null)
            {
                throw new ArgumentNullException(nameof(timeoutSelector));
            }
            SetRetryCount(maxRetryCount);
            retryDelaySelector = (attempt, exception, _) => timeoutSelector(attempt, exception);
            return this;
        }

        /// <summary>Waits baseWaitTime + exponentialWaitTime * 2^(attempt-1) milliseconds before each retry.</summary>
        public IQueryServiceErrorHandlerBuilder UsingFallbackRetryStrategy(int baseWaitTime, int exponentialWaitTime, int maxRetryCount)
        {
            SetRetryCount(maxRetryCount);
            retryDelaySelector = (attempt, _, _) => (int)Math.Min(int.MaxValue, baseWaitTime + exponentialWaitTime * (1L << Math.Min(attempt - 1, 20)));
            return this;
        }

        public IQueryServiceErrorHandlerBuilder NoRetryStrategy()
        {
            maxRetryCount = 0;
            return this;
        }

        public IQueryServiceErrorHandlerBuilder WithCustomErrorDetection(Func<HttpResponseMessage, bool> isError)
        {
            this.isError = isError ?? throw new ArgumentNullException(nameof(isError));
            return this;
        }

        public IntegratorRequestService WithErrorService(IntegratorErrorService errorService)
        {
            this.errorService = errorService ?? throw new ArgumentNullException(nameof(errorService));
            return this;
        }

        private void SetRetryCount(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
            maxRetryCount = count;
        }

        #endregion

        #region Requests

        public IResponseHandlerBuilder GetRequest(string url) => GetRequest(IntegratorContext.Simple(url));

        public IResponseHandlerBuilder GetRequest(IntegratorContext context) => new RequestBuilder(this, context, HttpMethod.Get).NoBody();

        public IRequestContentsBuilder DeleteRequest(string uri) => new RequestBuilder(this, IntegratorContext.Simple(uri), HttpMethod.Delete);

        public IRequestContentsBuilder PostRequest(string uri) => new RequestBuilder(this, IntegratorContext.Simple(uri), HttpMethod.Post);

        public IRequestContentsBuilder PutRequest(string uri) => new RequestBuilder(this, IntegratorContext.Simple(uri), HttpMethod.Put);

        public IRequestContentsBuilder CustomRequest(IntegratorContext context, HttpMethod method) => new RequestBuilder(this, context, method);

        public IRequestContentsBuilder CustomRequest(string uri, HttpMethod method) => new RequestBuilder(this, IntegratorContext.Simple(uri), method);

        public IResponseHandlerBuilder CustomRequest(IntegratorContext integratorContext, RequestBodyFactory requestBodyFactory)
        {
            if (requestBodyFactory == null)
            {
                throw new ArgumentNullException(nameof(requestBodyFactory));
            }
            return new RequestBuilder(this, integratorContext, requestBodyFactory.Method).WithBodyFactory(requestBodyFactory);
        }

        #endregion

        #region Sending

        /// <summary>
        /// Sends a request until it succeeds or may not be sent again. The answer of a success is returned
        /// (the caller disposes it); a failure is thrown as the error service's exception.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(IntegratorContext context, HttpMethod method, Func<IntegratorContext, IntegratorCommandObject> bodyFactory,
            IEnumerable<Tuple<string, IEnumerable<string>>> requestHeaders, CancellationToken token)
        {
            if (authBuilder == null)
            {
                throw new InvalidOperationException("Authorization is not configured.");
            }
            for (var attempt = 1; ; attempt++)
            {
                token.ThrowIfCancellationRequested();
                var command = bodyFactory(context);
                context.CustomHeaders = _ => RenderHeaders(context, requestHeaders);
                HttpResponseMessage response = null;
                ApiException failure;
                if (concurrencyLimit != null)
                {
                    await concurrencyLimit.WaitAsync(token).ConfigureAwait(false);
                }
                try
                {
                    if (throttle != null)
                    {
                        await throttle.WaitAsync(token).ConfigureAwait(false);
                    }
                    try
                    {
                        response = await authBuilder.SendRequestAsync(httpClient, context, method, command, token).ConfigureAwait(false);
                    }
                    catch (HttpRequestException ex) when (!token.IsCancellationRequested)
                    {
                        failure = new ApiException((int?)ex.StatusCode, ex.Message, ex);
                        if (!await MayRetryAsync(failure, new IntegratorRequest(method, context, command, attempt), null, attempt, token).ConfigureAwait(false))
                        {
                            throw failure;
                        }
                        continue;
                    }
                    if (throttleFilter != null)
                    {
                        await throttleFilter(response.Headers).ConfigureAwait(false);
                    }
                }
                finally
                {
                    concurrencyLimit?.Release();
                }

                if (!IsError(response))
                {
                    return response;
                }
                failure = errorService != null
                    ? await errorService.CreateExceptionAsync(response).ConfigureAwait(false)
                    : new ApiException((int)response.StatusCode, response.ReasonPhrase);
                var headers = response.Headers;
                failure.ResponseHeaders = headers;
                response.Dispose();
                if (!await MayRetryAsync(failure, new IntegratorRequest(method, context, command, attempt), headers, attempt, token).ConfigureAwait(false))
                {
                    throw failure;
                }
            }
        }

        private bool IsError(HttpResponseMessage response)
        {
            return !response.IsSuccessStatusCode || (isError != null && isError(response));
        }

        private async Task<bool> MayRetryAsync(ApiException failure, IntegratorRequest request, HttpResponseHeaders headers, int attempt, CancellationToken token)
        {
            if (attempt > maxRetryCount || !request.CanRetry)
            {
                return false;
            }
            bool? custom = canRetryHeuristics?.Invoke(failure, request);
            bool canRetry = custom ?? (!skipDefaultCanRetryHeuristics && (failure.Code == null || TransientStatusCodes.Contains(failure.Code.Value)));
            if (!canRetry)
            {
                return false;
            }
            var delay = retryDelaySelector(attempt, failure, headers);
            if (delay > 0)
            {
                await Task.Delay(delay, token).ConfigureAwait(false);
            }
            return true;
        }

        private IEnumerable<KeyValuePair<string, string>> RenderHeaders(IntegratorContext context, IEnumerable<Tuple<string, IEnumerable<string>>> requestHeaders)
        {
            foreach (var pair in customHeaders)
            {
                yield return pair;
            }
            if (customHeaderGenerator != null)
            {
                foreach (var pair in customHeaderGenerator(context))
                {
                    yield return pair;
                }
            }
            if (requestHeaders != null)
            {
                foreach (var header in requestHeaders)
                {
                    foreach (var value in header.Item2 ?? Enumerable.Empty<string>())
                    {
                        yield return new KeyValuePair<string, string>(header.Item1, value);
                    }
                }
            }
        }

        #endregion

        /// <summary>One request being built: its body, its extra headers, and how its answer is read.</summary>
        private sealed class RequestBuilder : IRequestContentsBuilder, IResponseHandlerBuilder
        {
            private readonly IntegratorRequestService service;
            private IntegratorContext context;
            private readonly HttpMethod method;
            private Func<IntegratorContext, IntegratorCommandObject> bodyFactory = _ => null;
            private List<Tuple<string, IEnumerable<string>>> requestHeaders;

            public RequestBuilder(IntegratorRequestService service, IntegratorContext context, HttpMethod method)
            {
                this.service = service;
                this.context = context ?? throw new ArgumentNullException(nameof(context));
                this.method = method ?? throw new ArgumentNullException(nameof(method));
            }

            public IResponseHandlerBuilder NoBody()
            {
                bodyFactory = _ => null;
                return this;
            }

            public IResponseHandlerBuilder WithBody(object body)
            {
                if (body is IntegratorCommandObject command)
                {
                    return WithBody(command);
                }
                var json = body == null ? JValue.CreateNull() : body as JToken ?? JToken.FromObject(body);
                bodyFactory = _ => new JsonBody(json);
                return this;
            }

            public IResponseHandlerBuilder WithBody(IntegratorCommandObject body)
            {
                bodyFactory = _ => body;
                return this;
            }

            public IResponseHandlerBuilder WithBodyFactory(RequestBodyFactory requestBodyFactory)
            {
                if (requestBodyFactory == null)
                {
                    throw new ArgumentNullException(nameof(requestBodyFactory));
                }
                bodyFactory = c => requestBodyFactory.BodyGenerator(c);
                return this;
            }

            public IResponseHandlerBuilder WithRequestHeaders(IEnumerable<Tuple<string, IEnumerable<string>>> customHeaders)
            {
                requestHeaders ??= new List<Tuple<string, IEnumerable<string>>>();
                requestHeaders.AddRange(customHeaders ?? Enumerable.Empty<Tuple<string, IEnumerable<string>>>());
                return this;
            }

            public IResponseHandlerBuilder Options(Dictionary<string, object> options)
            {
                var parameters = QueryOptions.Render(options ?? new Dictionary<string, object>()).ToList();
                if (parameters.Count == 0)
                {
                    return this;
                }
                var inner = context;
                context = new IntegratorContext(inner.QueryArgs, inner.FilterArgs, _ =>
                {
                    var uri = new System.Text.StringBuilder(inner.BuildUri(null));
                    QueryArgs.BuildQueryString(uri, parameters);
                    return uri.ToString();
                });
                return this;
            }

            public async Task<HeadersOnlyResult> ExecuteGetHeaders(CancellationToken token)
            {
                using (var response = await service.SendAsync(context, method, bodyFactory, requestHeaders, token).ConfigureAwait(false))
                {
                    return HeadersOnlyResult.FromResponse(response);
                }
            }

            public async Task<Stream> ExecuteGetStream(CancellationToken token)
            {
                var response = await service.SendAsync(context, method, bodyFactory, requestHeaders, token).ConfigureAwait(false);
                try
                {
                    var stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false);
                    return new ResponseOwningStream(stream, response);
                }
                catch
                {
                    response.Dispose();
                    throw;
                }
            }

            /// <summary>The body read as JSON; an empty body gives a JSON null.</summary>
            public async Task<JToken> ExecuteGetJToken(CancellationToken token)
            {
                using (var response = await service.SendAsync(context, method, bodyFactory, requestHeaders, token).ConfigureAwait(false))
                {
                    var text = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return JValue.CreateNull();
                    }
                    using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                    {
                        return JToken.ReadFrom(reader);
                    }
                }
            }

            public async Task<TResponse> Execute<TResponse>(CancellationToken token)
            {
                var json = await ExecuteGetJToken(token).ConfigureAwait(false);
                return json.Type == JTokenType.Null ? default(TResponse) : json.ToObject<TResponse>();
            }
        }

        /// <summary>A JSON body made from an object.</summary>
        private sealed class JsonBody : IntegratorCommandObject
        {
            private readonly JToken json;

            public JsonBody(JToken json)
            {
                this.json = json;
            }

            public override bool CanRetry => true;

            public override HttpContent CreateCommandContent() => new StringContent(json.ToString(Formatting.None), System.Text.Encoding.UTF8, "application/json");
        }

        /// <summary>A response body that closes its response when it is disposed.</summary>
        private sealed class ResponseOwningStream : Stream
        {
            private readonly Stream inner;
            private readonly HttpResponseMessage response;

            public ResponseOwningStream(Stream inner, HttpResponseMessage response)
            {
                this.inner = inner;
                this.response = response;
            }

            public override bool CanRead => inner.CanRead;
            public override bool CanSeek => inner.CanSeek;
            public override bool CanWrite => false;
            public override long Length => inner.Length;
            public override long Position { get => inner.Position; set => inner.Position = value; }
            public override void Flush() => inner.Flush();
            public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);
            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => inner.ReadAsync(buffer, offset, count, cancellationToken);
            public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) => inner.ReadAsync(buffer, cancellationToken);
            public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    inner.Dispose();
                    response.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
