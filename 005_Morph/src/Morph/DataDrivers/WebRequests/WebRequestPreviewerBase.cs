/*
 * Turns web requests into readable HTTP text previews. One path renders the outgoing request
 * (request line, headers and body) without sending it. The other path sends the request and
 * renders the response's status line, headers and body. Both paths build messages through the
 * shared WebRequestHttpMessageBuilder, collect warnings in a WebRequestValidationContext and
 * return the text with those warnings. Stream bodies are capped at MAX_PREVIEW_BYTES_OR_SYMBOLS
 * bytes by ReadBytesAsync, and when a read comes close to that cap the last decoded character is
 * dropped. Subclasses supply the two abstract entry points and choose the result type
 * TPreviewResult.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;

namespace Morph.DataDrivers.WebRequests
{
    /// <summary>
    /// TPreviewResult is the result type subclasses return from SendRequestAndFormatResponseAsync.
    /// The string-returning preview methods are shared by all subclasses.
    /// </summary>
    public abstract class WebRequestPreviewerBase<TPreviewResult>
    {
        protected WebRequestHttpMessageBuilder WebRequestHttpMessageBuilder 
            = new WebRequestHttpMessageBuilder();

        protected readonly FSharpOption<WebLocationDataConnector> _webLocationDataConnector;

        /// <summary>
        /// Upper bound, in bytes, on how much of a stream body ReadBytesAsync reads for a preview.
        /// </summary>
        protected const int MAX_PREVIEW_BYTES_OR_SYMBOLS = 30000;
        /// <summary>
        /// Body reads of at least 30000 - 4 = 29996 bytes count as possibly cut inside a multi-byte
        /// character. The decoded text then loses its last character, so a broken trailing
        /// character is not shown.
        /// </summary>
        protected const int MAX_BYTES_PER_CHAR_THR = 4; 

        private readonly Project _project;
        public Project Project => _project;

        protected WebRequestPreviewerBase(
            FSharpOption<WebLocationDataConnector> webLocationDataConnector, 
            Project project)
        {
            _webLocationDataConnector = webLocationDataConnector;
            // Only the project is required. The connector option is stored as given.
            _project = project ?? throw new ArgumentNullException(nameof(project));
        }

        public abstract Task<(string, Warning[])> PreviewRequestAsync(
            CancellationToken cancellationToken);

        public abstract Task<(TPreviewResult, Warning[])> SendRequestAndFormatResponseAsync(
            CancellationToken cancellationToken);

        /// <summary>
        /// Writes each header as "Name: v1, v2" plus a newline. NonValidated lists the values as
        /// stored, without parsing them first.
        /// </summary>
        private void AppendHttpHeaders(StringBuilder previewText, HttpHeaders headers)
        {
            foreach (var header in headers.NonValidated)
            {
                previewText.Append(header.Key);
                previewText.Append(": ");
                previewText.Append(string.Join(", ", header.Value));
                previewText.Append('\n');
            }
        }
        
        private void AppendHttpHeader(StringBuilder previewText, string headerName, string headerValue)
        {
            previewText.Append(headerName);
            previewText.Append(": ");
            previewText.Append(headerValue);
            previewText.Append('\n');
        }
        
        /// <summary>
        /// Builds the request message but never sends it. The returned text mimics the raw request
        /// a client would put on the wire.
        /// </summary>
        protected async Task<(string, Warning[])> FormatRequestAsync(
            WebLocationDataConnector connector, 
            WebRequest webRequest,
            WebRequestValidationContext webRequestValidationContext, 
            CancellationToken cancellationToken)
        {
            if (connector == null)
                throw new ArgumentNullException(nameof(connector));
            
            if (webRequest == null)
                throw new ArgumentNullException(nameof(webRequest));
            
            if (webRequestValidationContext == null)
                throw new ArgumentNullException(nameof(webRequestValidationContext));
            
            cancellationToken.ThrowIfCancellationRequested();
            
            using var webRequestMessage = 
                    await WebRequestHttpMessageBuilder.BuildWebRequest(
                        connector,
                        webRequest, 
                        webRequestValidationContext);
            
            var previewText = new StringBuilder();
            
            WebRequestHelper.ParseBaseUrl(connector.BaseUrl, webRequestValidationContext);
            // The request line uses the message's relative URI, so the base URL's scheme and host
            // do not appear in the preview.
            var requestUri = webRequestMessage.RelativeUri;
            
            using var httpRequestMessage = 
                WebRequestHttpMessageBuilder.BuildHttpRequestMessage(connector, webRequestMessage);

            previewText.Append(webRequestMessage.HttpMethod.Method.ToUpperInvariant());
            previewText.Append(' ');
            previewText.Append(requestUri);
            previewText.Append('\n');
            
            AppendHttpHeaders(previewText, httpRequestMessage.Headers);

            // A Connection line is added only when none was set explicitly. A null or false
            // ConnectionClose shows Keep-Alive, and true shows Close.
            if (!httpRequestMessage.Headers.TryGetValues("Connection", out _))
            {
                if (httpRequestMessage.Headers.ConnectionClose is { } isConnClosed)
                {
                    if (isConnClosed)
                        AppendHttpHeader(previewText, "Connection", "Close");
                    else
                        AppendHttpHeader(previewText, "Connection", "Keep-Alive");
                }
                else
                    AppendHttpHeader(previewText, "Connection", "Keep-Alive");
            }
            
            // This line is written for every preview, whether or not the request has content.
            AppendHttpHeader(previewText, "Transfer-Encoding", "chunked"); 

            // Starting at 0 keeps Expect out when there is no content. If the content headers have
            // no length, the value becomes null, and null > 0 is false, so Expect is skipped then
            // too.
            long? contentLength = 0; 
            if (httpRequestMessage.Content != null)
            {
                contentLength = httpRequestMessage.Content.Headers.ContentLength; 
                AppendHttpHeaders(previewText, httpRequestMessage.Content.Headers);
            }

            // Expect: 100-continue is shown only when the connector allows it and the body length
            // is known and positive.
            if (!connector.DontSendHeaderExpect100Continue)
            {
                if (contentLength > 0)
                {
                    AppendHttpHeader(previewText, "Expect", "100-continue");
                }
            }
            
            // An empty line separates the headers from the body, as in an HTTP message.
            previewText.Append('\n');

            if (httpRequestMessage.Content != null) 
            {
                switch (webRequest.WebRequestBody)
                {
                    // Multipart and raw file bodies are read as streams, capped at the preview
                    // limit, and decoded with the body's own ContentEncoding or UTF-8 when none is
                    // set.
                    case WebRequestBody.MultipartFileForm form:
                    { 
                        using var stream = 
                            await ((MultipartFormDataContent) httpRequestMessage.Content).ReadAsStreamAsync();
                        
                        var formBytes = await ReadBytesAsync(stream,
                            MAX_PREVIEW_BYTES_OR_SYMBOLS, 
                            cancellationToken);
                        var formText = OptionExt.DefaultValue(form.ContentEncoding, Encoding.UTF8).GetString(formBytes);
                        // If the read came within 4 bytes of the cap, the final character may be a
                        // split multi-byte sequence and is removed. Text of one character or less
                        // is left as is.
                        if (formBytes.Length >= MAX_PREVIEW_BYTES_OR_SYMBOLS - MAX_BYTES_PER_CHAR_THR && formText.Length > 1)
                            formText = StringUtil.RemoveRight(formText, 1);
                        
                        previewText.Append(formText);

                        break;
                    }
                    case WebRequestBody.FileRawContent fileRaw:
                    {
                        using var stream = await httpRequestMessage.Content.ReadAsStreamAsync();
            
                        var rawBytes = await ReadBytesAsync(stream, 
                            MAX_PREVIEW_BYTES_OR_SYMBOLS, 
                            cancellationToken);
                        var rawText = OptionExt.DefaultValue(fileRaw.ContentEncoding, Encoding.UTF8).GetString(rawBytes);
                        if (rawBytes.Length >= MAX_PREVIEW_BYTES_OR_SYMBOLS - MAX_BYTES_PER_CHAR_THR && rawText.Length > 1)
                            rawText = StringUtil.RemoveRight(rawText, 1);
                        
                        previewText.Append(rawText);
                        
                        break;
                    }
                    // Other bodies are read whole as a string, with no size cap.
                    default:
                        var httpRequestContent = await httpRequestMessage.Content.ReadAsStringAsync();
                        previewText.Append(httpRequestContent);
                        break;
                }
            }
            
            return (previewText.ToString(), webRequestValidationContext.GetWarningsAsObjects());
        }

        /// <summary>
        /// Copies at most maxLength bytes from the stream, stopping early when a read returns 0 at
        /// end of stream. The stream is not disposed here.
        /// </summary>
        private async Task<byte[]> ReadBytesAsync(Stream sourceStream, int maxLength, CancellationToken cancellationToken)
        {
            if (sourceStream == null)
                throw new ArgumentNullException(nameof(sourceStream));

            // A zero or negative limit is rejected rather than returning an empty array.
            if (maxLength <= 0)
                throw new ArgumentException("Data bytes should be more than 0", nameof(maxLength));
            
            var bufferSize = 1024*80; 
            byte[] buffer = new byte[bufferSize];
            
            using var memStream = new MemoryStream();

            int count;
            int totalCount = 0;
            // Each read asks for the smaller of the buffer size and the bytes still allowed, so
            // the total never passes maxLength. With maxLength 30000, the first read asks for
            // 30000; if 16384 bytes arrive, the next read asks for 13616.
            while (totalCount < maxLength && 
                   (count = await sourceStream.ReadAsync(buffer, 0, (maxLength-totalCount) > buffer.Length ? buffer.Length : (maxLength - totalCount), cancellationToken)) > 0)
            {
                await memStream.WriteAsync(buffer, 0, count, cancellationToken);
                totalCount += count;
            }
            return memStream.ToArray(); 
        }

        /// <summary>
        /// Makes request to obtain response
        /// and formats the response for further string preview  
        /// </summary>
        public async Task<(string, Warning[])> RunRequestForPreviewAsync(
                        WebRequest webRequest,  
                        WebLocationDataConnector connector,
                        CancellationToken cancellationToken)
        {
            // The connector is passed straight on to the builders without a null check here.
            if (webRequest == null)
                throw new ArgumentNullException(nameof(webRequest));
                
            cancellationToken.ThrowIfCancellationRequested();

            var webRequestValidationContext =  new WebRequestValidationContext();
            
            // A new cookie container per call means cookies from one preview never reach another.
            var cookies = new CookieContainer();

            try
            {
                using var httpClient = WebRequestHttpClientBuilder.BuildHttpClient(
                    connector,
                    cookies, 
                    webRequestValidationContext,
                    1);
                    
                using var webRequestMessage = await WebRequestHttpMessageBuilder.BuildWebRequest(
                    connector, 
                    webRequest, 
                    webRequestValidationContext);

                using var httpRequestMessage = WebRequestHttpMessageBuilder.BuildHttpRequestMessage(connector, webRequestMessage);
                // ResponseHeadersRead returns as soon as headers arrive. FormatResponseAsync can
                // then stream the body and stop at the cap instead of buffering the whole
                // response.
                using var httpResponseMessage = await httpClient.SendAsync(
                    httpRequestMessage, 
                    HttpCompletionOption.ResponseHeadersRead, 
                    cancellationToken);

                return (
                    await FormatResponseAsync(httpResponseMessage, cancellationToken), 
                    webRequestValidationContext.GetWarningsAsObjects()
                    );
            }
            catch (TaskCanceledException)
            {
                // A cancellation the caller did not request is taken as the HttpClient timeout and
                // reported as a TimeoutException. A cancellation the caller requested is rethrown
                // unchanged.
                if (!cancellationToken.IsCancellationRequested)
                    throw new TimeoutException(
                        "Connection timeout has been reached. Please check BaseUrl or WebInterfaceUrl");
                throw;
            }
          }

        /// <summary>
        /// Preview response data
        /// </summary>

        private async Task<string> FormatResponseAsync(HttpResponseMessage httpResponse, 
            CancellationToken cancellationToken)
        {
            // The body stream is opened before the try block, and the finally block disposes it
            // even if formatting throws.
            if (httpResponse == null)
                throw new ArgumentNullException(nameof(httpResponse));
            
            var memStream = await httpResponse.Content.ReadAsStreamAsync();
            try
            {
                var previewText = new StringBuilder();
                previewText.Append("HTTP/");
                // ToString(2) gives the major and minor parts only, e.g. "1.1", producing
                // "HTTP/1.1".
                previewText.Append(httpResponse.Version.ToString(2));
                previewText.Append(' ');
                // The numeric code is written, e.g. 404, followed by the server's reason phrase.
                previewText.Append(((int) httpResponse.StatusCode).ToString());
                previewText.Append(' ');
                previewText.Append(httpResponse.ReasonPhrase);
                previewText.Append('\n');
                
                AppendHttpHeaders(previewText, httpResponse.Headers);
                    
                if (httpResponse.Content != null)
                {
                    AppendHttpHeaders(previewText,
                        httpResponse.Content.Headers);
                }

                previewText.Append('\n');
                
                byte[] bytes = 
                        await ReadBytesAsync(memStream, MAX_PREVIEW_BYTES_OR_SYMBOLS, cancellationToken);
                
                // An empty body leaves the preview ending at the blank line after the headers.
                if (bytes.Length > 0)
                {
                    var encoding = Encoding.UTF8;
                    // Falls back to UTF-8 when there is no Content-Type or no charset. A charset
                    // name that GetEncoding does not know also leaves UTF-8.
                    if (httpResponse.Content.Headers.TryGetValues("Content-Type", out var contentTypes))
                    {
                        // Only the first Content-Type value is looked at.
                        var contentType = contentTypes.FirstOrDefault();
                        if (contentType != null &&
                            MediaTypeHeaderValue.TryParse(contentType, out var contentTypeValue) &&
                            !string.IsNullOrEmpty(contentTypeValue.CharSet))
                        {
                            try
                            {
                                // Quotes around the charset are removed, so charset="utf-8" is
                                // looked up as utf-8.
                                encoding = Encoding.GetEncoding(contentTypeValue.CharSet.Trim('"'));
                            }
                            catch (ArgumentException)
                            {
                                encoding = Encoding.UTF8;
                            }
                        }
                    }

                    var responseBody = encoding.GetString(bytes);
                    // Same trimming as for request bodies. A body of 29996 bytes or more may end
                    // mid-character in the chosen encoding, so its last decoded character is
                    // dropped.
                    if (bytes.Length >= MAX_PREVIEW_BYTES_OR_SYMBOLS - MAX_BYTES_PER_CHAR_THR && responseBody.Length > 1)
                        responseBody = StringUtil.RemoveRight(responseBody, 1);
                    
                    previewText.Append(responseBody); 
                }
                
                return previewText.ToString();
            }
            finally {
                memStream.Dispose();
            } 
        }
    }
}
