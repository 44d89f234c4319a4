using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.Sdk.Dto;
using Morph.Server.Sdk.Dto.Errors;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Exceptions;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;
using Newtonsoft.Json;

namespace Morph.Server.Sdk.Client
{
    /// <summary>
    /// Sends JSON requests to the server's api (<c>{server}/api/v1/{url}</c>) and reads the answers.
    /// An answer that is not a success becomes the error of the result: 401, 403, 404 and 409 as their typed
    /// exceptions (404 and 409 when the body is none or names the plain NotFound or Conflict), another body of the server's error form through <see cref="BuildCustomExceptionFromErrorResponse"/>,
    /// and anything else as <see cref="MorphClientGeneralException"/>.
    /// </summary>
    public class MorphServerRestClient : IRestClient
    {
        private const string ApiRoot = "api/v1/";

        private readonly Uri baseAddress;
        private readonly IJsonSerializer jsonSerializer;
        private HttpClient httpClient;

        public MorphServerRestClient(HttpClient httpClient, Uri baseAddress, IJsonSerializer jsonSerializer, ILegacyApiSessionRefresher sessionRefresher, HttpSecurityState httpSecurityState)
        {
            this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            this.baseAddress = baseAddress ?? throw new ArgumentNullException(nameof(baseAddress));
            this.jsonSerializer = jsonSerializer ?? new NewtonsoftJsonSerializer();
            SessionRefresher = sessionRefresher;
            HttpSecurityState = httpSecurityState;
        }

        public HttpClient HttpClient => httpClient;

        public ILegacyApiSessionRefresher SessionRefresher { get; }

        public HttpSecurityState HttpSecurityState { get; }

        public Uri BaseAddress => baseAddress;

        public Task<ApiResult<TResult>> GetAsync<TResult>(string url, NameValueCollection query, HeadersCollection headersCollection, CancellationToken cancellationToken)
            => SendAsync<TResult>(HttpMethod.Get, url, null, query, headersCollection, cancellationToken);

        public Task<ApiResult<TResult>> PostAsync<TModel, TResult>(string url, TModel model, NameValueCollection query, HeadersCollection headersCollection, CancellationToken cancellationToken)
            => SendAsync<TResult>(HttpMethod.Post, url, SerializeModel(model), query, headersCollection, cancellationToken);

        public Task<ApiResult<TResult>> PutAsync<TModel, TResult>(string url, TModel model, NameValueCollection query, HeadersCollection headersCollection, CancellationToken cancellationToken)
            => SendAsync<TResult>(HttpMethod.Put, url, SerializeModel(model), query, headersCollection, cancellationToken);

        public Task<ApiResult<TResult>> DeleteAsync<TResult>(string url, NameValueCollection query, HeadersCollection headersCollection, CancellationToken cancellationToken)
            => SendAsync<TResult>(HttpMethod.Delete, url, null, query, headersCollection, cancellationToken);

        public Task<ApiResult<TResult>> HeadAsync<TResult>(string url, NameValueCollection query, HeadersCollection headersCollection, CancellationToken cancellationToken)
            => SendAsync<TResult>(HttpMethod.Head, url, null, query, headersCollection, cancellationToken);

        public async Task<ApiResult<FetchFileStreamData>> RetrieveFileGetAsync(string url, NameValueCollection query, HeadersCollection headersCollection, Action<FileTransferProgressEventArgs> onReceiveProgress, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = null;
            try
            {
                using (var request = BuildRequest(HttpMethod.Get, url, null, query, headersCollection))
                {
                    response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                }
                var headers = ResponseHeaders.From(response);
                if (!response.IsSuccessStatusCode)
                {
                    var error = await BuildErrorAsync(response).ConfigureAwait(false);
                    response.Dispose();
                    return ApiResult<FetchFileStreamData>.Fail(error, headers);
                }
                var fileName = response.Content.Headers.ContentDisposition?.FileNameStar ?? response.Content.Headers.ContentDisposition?.FileName;
                fileName = fileName?.Trim('"');
                var fileSize = response.Content.Headers.ContentLength;
                var body = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
                var stream = new ResponseStream(body, response, fileName, fileSize, onReceiveProgress);
                onReceiveProgress?.Invoke(new FileTransferProgressEventArgs(FileProgressState.Starting, fileName, fileSize, 0));
                return ApiResult<FetchFileStreamData>.Ok(new FetchFileStreamData(stream, fileName, fileSize), headers);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException) || !cancellationToken.IsCancellationRequested)
            {
                response?.Dispose();
                return ApiResult<FetchFileStreamData>.Fail(ex, null);
            }
        }

        public Task<ApiResult<TResult>> PostFileStreamAsync<TResult>(string url, SendFileStreamData sendFileStreamData, NameValueCollection query, HeadersCollection headersCollection, Action<FileTransferProgressEventArgs> onSendProgress, CancellationToken cancellationToken)
            => SendFileStreamAsync<TResult>(HttpMethod.Post, url, sendFileStreamData, query, headersCollection, onSendProgress, cancellationToken);

        public async Task<ApiResult<TResult>> SendFileStreamAsync<TResult>(HttpMethod httpMethod, string url, SendFileStreamData sendFileStreamData, NameValueCollection query, HeadersCollection headersCollection, Action<FileTransferProgressEventArgs> onSendProgress, CancellationToken cancellationToken)
        {
            if (sendFileStreamData == null)
            {
                throw new ArgumentNullException(nameof(sendFileStreamData));
            }
            var fileContent = new ProgressStreamContent(sendFileStreamData.Stream, sendFileStreamData.FileName, sendFileStreamData.Length, onSendProgress);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            var form = new MultipartFormDataContent();
            form.Add(fileContent, "files", sendFileStreamData.FileName);
            return await SendAsync<TResult>(httpMethod, url, form, query, headersCollection, cancellationToken).ConfigureAwait(false);
        }

        public Task<ApiResult<TResult>> PushStreamAsync<TResult>(HttpMethod httpMethod, string url, PushFileStreamData pushFileStreamData, NameValueCollection query, HeadersCollection headersCollection, CancellationToken cancellationToken)
            => PushStreamAsync<TResult>(httpMethod, url, pushFileStreamData, query, headersCollection, null, cancellationToken);

        public Task<ApiResult<TResult>> PushStreamAsync<TResult>(HttpMethod httpMethod, string url, PushFileStreamData pushFileStreamData, NameValueCollection query, HeadersCollection headersCollection, FormValueData formValue, CancellationToken cancellationToken)
        {
            if (pushFileStreamData == null)
            {
                throw new ArgumentNullException(nameof(pushFileStreamData));
            }
            var pushContent = new PushStreamContent(pushFileStreamData.PushCallback, cancellationToken);
            pushContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            var form = new MultipartFormDataContent();
            if (formValue != null)
            {
                if (formValue.Value != null)
                {
                    // Written as its own type: the contract serializer can't write a value given as object.
                    form.Add(new StringContent(jsonSerializer.Serialize(formValue.Value.GetType(), formValue.Value), Encoding.UTF8, "application/json"), formValue.Name);
                }
            }
            form.Add(pushContent, "files", pushFileStreamData.FileName ?? "file");
            var headers = new HeadersCollection();
            headers.AddRange(headersCollection);
            if (pushFileStreamData.IfMatch != null)
            {
                headers.Add("If-Match", pushFileStreamData.IfMatch.ToString());
            }
            return SendAsync<TResult>(httpMethod, url, form, query, headers, cancellationToken);
        }

        /// <summary>Turns an error body of the server into the exception the caller gets.</summary>
        protected virtual Exception BuildCustomExceptionFromErrorResponse(string rawContent, ErrorResponse errorResponse)
        {
            return new MorphClientGeneralException(errorResponse.error.code, errorResponse.error.message);
        }

        /// <summary>Reads the server's error body; null when the body is not of that form.</summary>
        protected virtual ErrorResponse DeserializeErrorResponse(string rawContent)
        {
            if (string.IsNullOrWhiteSpace(rawContent))
            {
                return null;
            }
            try
            {
                var errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(rawContent);
                return errorResponse?.error == null ? null : errorResponse;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        protected virtual HttpContent SerializeModel<TModel>(TModel model)
        {
            if (model == null || model is NoContentRequest)
            {
                return null;
            }
            if (model is Newtonsoft.Json.Linq.JToken json)
            {
                // A body built as a JSON document is sent as it stands; a contract serializer can't write it.
                return new StringContent(json.ToString(Formatting.None), Encoding.UTF8, "application/json");
            }
            return new StringContent(jsonSerializer.Serialize(model), Encoding.UTF8, "application/json");
        }

        protected virtual TResult DeserializeModel<TResult>(string content)
        {
            if (typeof(TResult) == typeof(string))
            {
                // A string answer may come as a JSON string or as plain text.
                var trimmed = content.TrimStart();
                return (TResult)(object)(trimmed.StartsWith("\"") ? JsonConvert.DeserializeObject<string>(content) : content);
            }
            return JsonConvert.DeserializeObject<TResult>(content);
        }

        private async Task<ApiResult<TResult>> SendAsync<TResult>(HttpMethod method, string url, HttpContent content, NameValueCollection query, HeadersCollection headersCollection, CancellationToken cancellationToken)
        {
            try
            {
                using (var request = BuildRequest(method, url, content, query, headersCollection))
                using (var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false))
                {
                    var headers = ResponseHeaders.From(response);
                    if (!response.IsSuccessStatusCode)
                    {
                        return ApiResult<TResult>.Fail(await BuildErrorAsync(response).ConfigureAwait(false), headers);
                    }
                    if (typeof(TResult) == typeof(NoContentResult))
                    {
                        return ApiResult<TResult>.Ok((TResult)(object)new NoContentResult(), headers);
                    }
                    var body = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                    if (string.IsNullOrWhiteSpace(body))
                    {
                        return ApiResult<TResult>.Ok(default(TResult), headers);
                    }
                    try
                    {
                        return ApiResult<TResult>.Ok(DeserializeModel<TResult>(body), headers);
                    }
                    catch (Exception ex) when (ex is JsonException || ex is InvalidCastException)
                    {
                        return ApiResult<TResult>.Fail(new ResponseParseException("The server's answer could not be read: " + ex.Message, ex), headers);
                    }
                }
            }
            catch (Exception ex) when (!(ex is OperationCanceledException) || !cancellationToken.IsCancellationRequested)
            {
                return ApiResult<TResult>.Fail(ex, null);
            }
        }

        private HttpRequestMessage BuildRequest(HttpMethod method, string url, HttpContent content, NameValueCollection query, HeadersCollection headersCollection)
        {
            var request = new HttpRequestMessage(method, BuildUri(url, query));
            if (content != null)
            {
                request.Content = content;
            }
            if (!string.IsNullOrEmpty(MorphServerApiClientGlobalConfig.ClientId))
            {
                request.Headers.TryAddWithoutValidation("X-Client-Id", MorphServerApiClientGlobalConfig.ClientId);
            }
            request.Headers.TryAddWithoutValidation("X-Client-Sdk", MorphServerApiClientGlobalConfig.SDKVersion);
            if (headersCollection != null)
            {
                foreach (var header in headersCollection)
                {
                    request.Headers.Remove(header.Key);
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return request;
        }

        internal Uri BuildUri(string url, NameValueCollection query)
        {
            var root = baseAddress.AbsoluteUri.EndsWith("/") ? baseAddress.AbsoluteUri : baseAddress.AbsoluteUri + "/";
            var builder = new StringBuilder(root);
            builder.Append(ApiRoot);
            builder.Append((url ?? string.Empty).TrimStart('/'));
            if (query != null && query.Count > 0)
            {
                var separator = url != null && url.Contains('?') ? '&' : '?';
                foreach (var key in query.AllKeys)
                {
                    foreach (var value in query.GetValues(key) ?? new string[] { null })
                    {
                        builder.Append(separator);
                        builder.Append(Uri.EscapeDataString(key ?? string.Empty));
                        builder.Append('=');
                        builder.Append(Uri.EscapeDataString(value ?? string.Empty));
                        separator = '&';
                    }
                }
            }
            return new Uri(builder.ToString());
        }

        private async Task<Exception> BuildErrorAsync(HttpResponseMessage response)
        {
            string raw = null;
            try
            {
                raw = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
            var errorResponse = DeserializeErrorResponse(raw);
            var message = errorResponse?.error?.message;
            if (string.IsNullOrEmpty(message))
            {
                message = $"{(int)response.StatusCode} {response.ReasonPhrase}";
            }
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    return new MorphApiUnauthorizedException(message);
                case HttpStatusCode.Forbidden:
                    return new MorphApiForbiddenException(message);
                case HttpStatusCode.NotFound when errorResponse == null || errorResponse.error.code == "NotFound":
                    return new MorphApiNotFoundException(message);
                case HttpStatusCode.Conflict when errorResponse == null || errorResponse.error.code == "Conflict":
                    return new MorphApiConflictException(message);
            }
            if (errorResponse != null)
            {
                return BuildCustomExceptionFromErrorResponse(raw, errorResponse);
            }
            return new MorphClientGeneralException(((int)response.StatusCode).ToString(), message);
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref httpClient, null)?.Dispose();
        }

        /// <summary>The body of a download: reports progress as it is read and closes the response with it.</summary>
        private sealed class ResponseStream : Stream
        {
            private readonly Stream inner;
            private readonly HttpResponseMessage response;
            private readonly string fileName;
            private readonly long? fileSize;
            private readonly Action<FileTransferProgressEventArgs> onProgress;
            private long processed;

            public ResponseStream(Stream inner, HttpResponseMessage response, string fileName, long? fileSize, Action<FileTransferProgressEventArgs> onProgress)
            {
                this.inner = inner;
                this.response = response;
                this.fileName = fileName;
                this.fileSize = fileSize;
                this.onProgress = onProgress;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => fileSize ?? throw new NotSupportedException();
            public override long Position { get => processed; set => throw new NotSupportedException(); }

            public override int Read(byte[] buffer, int offset, int count) => Count(inner.Read(buffer, offset, count));

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
                => Count(await inner.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false));

            public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
                => Count(await inner.ReadAsync(buffer, cancellationToken).ConfigureAwait(false));

            private int Count(int read)
            {
                processed += read;
                onProgress?.Invoke(new FileTransferProgressEventArgs(read == 0 ? FileProgressState.Finishing : FileProgressState.Processing, fileName, fileSize, processed));
                return read;
            }

            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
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

        /// <summary>An upload body read from a stream, reporting progress.</summary>
        private sealed class ProgressStreamContent : HttpContent
        {
            private readonly Stream source;
            private readonly string fileName;
            private readonly long length;
            private readonly Action<FileTransferProgressEventArgs> onProgress;

            public ProgressStreamContent(Stream source, string fileName, long length, Action<FileTransferProgressEventArgs> onProgress)
            {
                this.source = source;
                this.fileName = fileName;
                this.length = length;
                this.onProgress = onProgress;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                var buffer = new byte[81920];
                long sent = 0;
                onProgress?.Invoke(new FileTransferProgressEventArgs(FileProgressState.Starting, fileName, length, 0));
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                    sent += read;
                    onProgress?.Invoke(new FileTransferProgressEventArgs(FileProgressState.Processing, fileName, length, sent));
                }
                onProgress?.Invoke(new FileTransferProgressEventArgs(FileProgressState.Finishing, fileName, length, sent));
            }

            protected override bool TryComputeLength(out long computed)
            {
                computed = length;
                return true;
            }
        }

        /// <summary>An upload body written by a callback into the request stream.</summary>
        private sealed class PushStreamContent : HttpContent
        {
            private readonly PushStreamCallback callback;
            private readonly CancellationToken cancellationToken;

            public PushStreamContent(PushStreamCallback callback, CancellationToken cancellationToken)
            {
                this.callback = callback ?? throw new ArgumentNullException(nameof(callback));
                this.cancellationToken = cancellationToken;
            }

            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context) => callback(stream, cancellationToken);

            protected override bool TryComputeLength(out long length)
            {
                length = -1;
                return false;
            }
        }
    }
}
