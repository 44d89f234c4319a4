/*
 * Base for HTTP API clients: subclasses supply body serialization and response deserialization,
 * and they may add URL and header parameters before each request. GetAsync and SendAsync go
 * through SendAsyncApiResult, which calls the BeforeRequestConstructed hook, builds the request
 * message with a query string and headers, sends it on the held HttpClient and turns the response
 * into an ApiResult. Non-success codes 404, 401 and 403 become specific exceptions. SendAsync and
 * GetAsync unwrap the result and throw on failure, while GetAsyncApiResult hands it back
 * unchanged. The instance disposes its HttpClient in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.RestApi.Exceptions;
using Morph.DataDrivers.RestApi.Model;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.RestApi
{
    /// <summary>Класс клиентского взаимодействия с API</summary>
    /// <param name="httpClient">Объект <see cref="System.Net.Http.HttpClient"/></param>
    public abstract class BaseApiClient : IDisposable
    {
        /// <summary>
        /// Used for every request of this instance; Dispose disposes it and sets the field to null.
        /// </summary>
        private HttpClient _httpClient;

        public BaseApiClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>Тип отправляемых запросов</summary>
        public UriKind UriKind { get; set; } = UriKind.Relative;

        /// <summary>Метод сериализации модели в контент запроса</summary>
        /// <param name="model">T</param>
        protected abstract HttpContent SerializeModel<T>(T model);

        /// <summary>Метод десериализации ответа запроса</summary>
        /// <param name="data">string</param>
        protected abstract TResult DeserializeModel<TResult>(string data);

        /// <summary>Событие происходящее перед отправкой запроса</summary>
        protected virtual void BeforeRequestConstructed(IDictionary<string, string> urlParameters, IDictionary<string, string> headerParameters)
        {
        }

        /// <summary>Получить данные с сервера</summary>
        protected async Task<TResult> GetAsync<TResult>(string path, CancellationToken cancellationToken, IDictionary<string, string> urlParameters = null, IDictionary<string, string> headerParameters = null) where TResult : class
        {
            // GET sends no body: the model is null and Marker only fills the body type argument.
            return await SendAsync<TResult, Marker>(HttpMethod.Get, path, null, cancellationToken, urlParameters, headerParameters);
        }

        /// <summary>Получить данные с сервера c обертыванием в <see cref="ApiResult{T}"/></summary>
        protected async Task<ApiResult<TResult>> GetAsyncApiResult<TResult>(string path, CancellationToken cancellationToken, IDictionary<string, string> urlParameters = null, IDictionary<string, string> headerParameters = null) where TResult : class
        {
            return await SendAsyncApiResult<TResult, Marker>(HttpMethod.Get, path, null, cancellationToken, urlParameters, headerParameters);
        }

        /// <summary>Отправить запрос и обернуть в <see cref="ApiResult{T}"/></summary>
        /// <param name="httpMethod">Http метод отправляемого запроса</param>
        /// <param name="path">Относительный путь к api</param>
        /// <param name="model">Тело http запроса или null</param>
        /// <param name="cancellationToken">Токен отмены запроса</param>
        /// <param name="urlParameters">Url параметры запроса</param>
        /// <param name="headerParameters">Http параметры заголовка запроса</param>
        protected virtual async Task<ApiResult<TResult>> SendAsyncApiResult<TResult, T>(HttpMethod httpMethod, string path, T model, CancellationToken cancellationToken, IDictionary<string, string> urlParameters = null, IDictionary<string, string> headerParameters = null) where TResult : class where T : class
        {
            // Null dictionaries are replaced with empty ones so the hook and BuildHttpRequest can
            // add to them and enumerate them; dictionaries passed in by a caller are changed in
            // place by the hook.
            urlParameters = urlParameters ?? new Dictionary<string, string>();
            headerParameters = headerParameters ?? new Dictionary<string, string>();
            // Runs before the body and the request are built, so entries the hook adds end up in
            // the query string and headers.
            BeforeRequestConstructed(urlParameters, headerParameters);

            // A model that is already HttpContent is sent as is; anything else, including the null
            // model of a GET, goes to SerializeModel, so implementations must accept null.
            var httpContent = model as HttpContent ?? SerializeModel(model);

            // The hook, serialization and request building sit outside the try, so their
            // exceptions propagate to the caller instead of becoming a Fail result.
            using (var requestMessage = BuildHttpRequest(httpMethod, path, httpContent, urlParameters, headerParameters))
            {
                try
                {
                    // ResponseHeadersRead lets the call return once the headers arrive; the body
                    // is read later in DeserializeResponse, which must finish before this using
                    // block disposes the response.
                    using (var httpResponseMessage = await _httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                    {
                        // Only 2xx codes are treated as success; for any other code the body is
                        // not deserialized.
                        if (httpResponseMessage.IsSuccessStatusCode)
                        {
                            var dataModel = await DeserializeResponse<TResult>(httpResponseMessage);
                            return ApiResult<TResult>.Ok(dataModel, httpResponseMessage.StatusCode, OptionExt.SomeIfNotNull(httpResponseMessage.Headers));
                        }

                        var error = await BuildErrorFromResponse(httpResponseMessage);
                        return ApiResult<TResult>.Fail(error, httpResponseMessage.StatusCode, OptionExt.SomeIfNotNull(httpResponseMessage.Headers));
                    }
                }
                catch (TaskCanceledException)
                {
                    // A cancelled caller token propagates as cancellation; any other
                    // TaskCanceledException, such as an HttpClient timeout, becomes a Fail result
                    // with a TimeoutException, status 0 and no headers.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw;
                    }
                    return ApiResult<TResult>.Fail(new TimeoutException("Timeout request"), default(HttpStatusCode), FSharpOption<HttpResponseHeaders>.None);
                }
                catch (Exception e)
                {
                    // Network errors and deserialization errors, for example invalid JSON, are
                    // returned as Fail with status 0 rather than thrown.
                    return ApiResult<TResult>.Fail(e, default(HttpStatusCode), FSharpOption<HttpResponseHeaders>.None);
                }
            }
        }

        /// <summary>Отправить запрос</summary>
        /// <param name="httpMethod">Http метод отправляемого запроса</param>
        /// <param name="path">Относительный путь к api</param>
        /// <param name="model">Тело http запроса или null</param>
        /// <param name="cancellationToken">Токен отмены запроса</param>
        /// <param name="urlParameters">Url параметры запроса</param>
        /// <param name="headerParameters">Http параметры заголовка запроса</param>
        protected virtual async Task<TResult> SendAsync<TResult, T>(HttpMethod httpMethod, string path, T model, CancellationToken cancellationToken, IDictionary<string, string> urlParameters = null, IDictionary<string, string> headerParameters = null) where TResult : class where T : class
        {
            try
            {
                // The same token is passed on, so the when filter below judges cancellation by the
                // caller's own token.
                var apiResult = await SendAsyncApiResult<TResult, T>(httpMethod, path, model, cancellationToken, urlParameters, headerParameters);
                if (apiResult.IsSucceed)
                {
                    return apiResult.Data;
                }
                // Throws the stored exception itself, so a 404 reaches the caller as
                // NotFoundApiException.
                throw apiResult.Error;
            }
            catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                // A TaskCanceledException that reaches here while the caller's token is not
                // cancelled is reported as a timeout; with the token cancelled, the filter lets it
                // propagate unchanged.
                throw new TimeoutException("Timeout request");
            }
        }

        /// <summary>Десериализовать данные ответа</summary>
        /// <param name="response">Ответ на выполнение запроса</param>
        protected virtual async Task<TResult> DeserializeResponse<TResult>(HttpResponseMessage response)
        {
            // For NoContentResult the body is read to the end and discarded, and the default
            // value, which is null for this reference type, is returned.
            if (typeof(TResult) == typeof(NoContentResult))
            {
                await response.Content.ReadAsStringAsync();
                return default(TResult);
            }

            // The body is copied into a MemoryStream because the response is disposed once
            // SendAsyncApiResult leaves its using block; the caller owns the returned stream.
            if (typeof(TResult) == typeof(Stream))
            {
                var memoryStream = new MemoryStream();
                var stream = await response.Content.ReadAsStreamAsync();
                try
                {
                    await stream.CopyToAsync(memoryStream);
                }
                finally
                {
                    if (stream != null)
                    {
                        await stream.DisposeAsync();
                    }
                }

                // Rewinds the stream so the caller reads from the first byte instead of from the
                // end left by the copy.
                memoryStream.Position = 0L;
                return (TResult)(object)memoryStream;
            }

            // All remaining types need the whole body as text: a string is returned raw, a JToken
            // is parsed, and anything else goes to DeserializeModel.
            var responseContent = await response.Content.ReadAsStringAsync();
            if (typeof(TResult) == typeof(string))
            {
                return (TResult)(object)responseContent;
            }
            if (typeof(TResult) == typeof(JToken))
            {
                return (TResult)(object)JToken.Parse(responseContent);
            }
            return DeserializeModel<TResult>(responseContent);
        }

        /// <summary>Создать ошибку</summary>
        /// <param name="httpResponseMessage">Ответ на выполнение запроса</param>
        /// <param name="message">Сообщение ошибки</param>
        protected virtual Task<Exception> BuildErrorFromResponse(HttpResponseMessage httpResponseMessage, string message = null)
        {
            // Precedence is explicit message, then reason phrase, then status name; for example, a
            // 404 without a reason phrase gives "NotFound".
            var messageText = message ?? httpResponseMessage.ReasonPhrase ?? httpResponseMessage.StatusCode.ToString();

            Exception e;
            switch (httpResponseMessage.StatusCode)
            {
                case HttpStatusCode.NotFound:
                    e = new NotFoundApiException(messageText);
                    break;
                case HttpStatusCode.Unauthorized:
                    e = new UnauthorizedApiException(messageText);
                    break;
                case HttpStatusCode.Forbidden:
                    e = new ForbiddenApiException(messageText);
                    break;
                default:
                    e = new ApiClientException(messageText);
                    break;
            }

            // The work is synchronous, but the Task return type lets overrides read the response
            // body asynchronously.
            return Task.FromResult(e);
        }

        /// <summary>Построить http запрос</summary>
        protected virtual HttpRequestMessage BuildHttpRequest(HttpMethod httpMethod, string path, HttpContent httpContent, IDictionary<string, string> urlParameters, IDictionary<string, string> headerParameters)
        {
            // With no parameters the path is used unchanged; otherwise the query is appended with
            // '&' when the path already has a '?', so "items?page=2" becomes "items?page=2&"
            // followed by the encoded parameters.
            if (urlParameters.Count != 0)
            {
                var p = UrlHelper.ToQueryString(urlParameters, UrlHelper.NullValueHandling.Include, UrlHelper.RepeatedKeyHandling.UseLast);
                path = path.Contains('?')
                    ? path + "&" + p
                    : path + "?" + p;
            }

            // UriKind is Relative by default, so the path is resolved against the HttpClient's
            // BaseAddress.
            var message = new HttpRequestMessage
            {
                RequestUri = new Uri(path, UriKind),
                Content = httpContent,
                Method = httpMethod
            };

            foreach (var x in headerParameters)
            {
                // Request headers go through HttpRequestHeaders.Add, which validates them; a
                // content header such as Content-Type throws here and must be set on the
                // HttpContent instead.
                message.Headers.Add(x.Key, x.Value);
            }

            return message;
        }

        /// <summary>
        /// Because the field is cleared, a second call does nothing; the HttpClient passed to the
        /// constructor is disposed here, even if other code still holds it.
        /// </summary>
        public virtual void Dispose()
        {
            if (_httpClient != null)
            {
                _httpClient.Dispose();
                _httpClient = null;
            }
        }
    }
}
