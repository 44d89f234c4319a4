/*
 * Turns a WebRequest and its WebLocationDataConnector into an HttpRequestMessage in two steps.
 * BuildWebRequest merges the connector's URL parameters, headers and base URL with those of the
 * request, checks the Content-Type header, and builds the body for each WebRequestBody case into a
 * WebRequestMessage. BuildHttpRequestMessage then copies that message's URI, content and method
 * into an HttpRequestMessage and adds its headers under the rules in the headerResolution table.
 * The User-Agent value is computed once in the static constructor and is shared by every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.RestApi;
using Morph.FSContracts;

namespace Morph.DataDrivers.WebRequests
{
    public class WebRequestHttpMessageBuilder
    {
        /// <summary>
        /// Tells BuildHttpRequestMessage how a listed header name is treated: SingleValue and
        /// CannotSupport throw, CannotAdd is skipped, Either is added with or without validation
        /// depending on the connector, and CanAdd is added without validation.
        /// </summary>
        private enum HttpHeaderResolution
        {
            SingleValue = 0,
            CannotSupport = 1,
            CannotAdd = 2,
            Either = 3,
            CanAdd = 4
        }

        private static readonly JsonBodyContentFormatter jsonBodyContentFormatter = new JsonBodyContentFormatter();

        private static readonly string productVersionHeader = string.Empty;

        /// <summary>
        /// Matching ignores case, so "content-type" hits the same entry. Content-type and
        /// Content-Encoding are skipped because they belong on the HttpContent, which
        /// BuildWebRequest builds from the Content-Type value. Names that are not listed go through
        /// the validating Headers.Add.
        /// </summary>
        private static readonly Dictionary<string, HttpHeaderResolution> headerResolution =
            new Dictionary<string, HttpHeaderResolution>(StringComparer.OrdinalIgnoreCase)
            {
                { "Host", HttpHeaderResolution.SingleValue },
                { "Content-length", HttpHeaderResolution.CannotSupport },
                { "Content-type", HttpHeaderResolution.CannotAdd },
                { "Content-Encoding", HttpHeaderResolution.CannotAdd },
                { "Authorization", HttpHeaderResolution.Either },
                { "User-agent", HttpHeaderResolution.CanAdd }
            };

        /// <summary>
        /// Builds the User-Agent value as "Morph/{major}.{minor}" from the parsed version. If
        /// parsing throws, the field keeps its empty-string value.
        /// </summary>
        static WebRequestHttpMessageBuilder()
        {
            try
            {
                var version = Version.Parse("4.0");

                productVersionHeader = $"Morph/{version.Major}.{version.Minor}";
            }
            catch (Exception)
            {
            }
        }

        /// Note: this function does not validate request message
        public HttpRequestMessage BuildHttpRequestMessage(WebLocationDataConnector webLocationDataConnector, WebRequestMessage webRequestMessage)
        {
            // Headers come from the message, not the connector, because BuildWebRequest has
            // already merged the connector's headers into it.
            if (webLocationDataConnector is null)
                throw new ArgumentNullException(nameof(webLocationDataConnector));

            if (webRequestMessage == null)
                throw new ArgumentNullException(nameof(webRequestMessage));

            // RequestUri gets the absolute URI that combineUri built, despite the property's name.
            // Content stays null for WebRequestBody.Nothing.
            var httpRequestMessage = new HttpRequestMessage
            {
                RequestUri = webRequestMessage.RelativeUri,
                Content = webRequestMessage.HttpContent,
                Method = webRequestMessage.HttpMethod
            };

            foreach (var keyValue in webRequestMessage.Headers)
            {
                // Null or empty names are skipped without error.
                if (!string.IsNullOrEmpty(keyValue.Key))
                {
                    // The lookup and the add both use the trimmed name.
                    var key = keyValue.Key.Trim();

                    // Both the lookup and the add use the trimmed name, so " Host " is still
                    // caught by the table.
                    if (headerResolution.TryGetValue(key, out var resolution))
                    {
                        switch (resolution)
                        {
                            case HttpHeaderResolution.CannotAdd:
                                // silently ignore this header
                                break;
                            case HttpHeaderResolution.SingleValue:
                                throw new Exception($"Http header '{key}' must be set with a special field, '{key}' cannot be supported");
                            case HttpHeaderResolution.CannotSupport:
                                throw new Exception($"Http header '{key}' cannot be supported");
                            case HttpHeaderResolution.Either:
                                // TryAddWithoutValidation stores the value in any format and fails
                                // only if the name cannot go on request headers. Headers.Add
                                // instead parses the value and throws when it is not a well-formed
                                // Authorization value.
                                if (webLocationDataConnector.AllowNonStandardAuthorizationHeader)
                                {
                                    if (!httpRequestMessage.Headers.TryAddWithoutValidation(key, keyValue.Value))
                                        throw new Exception($"Http header '{key}' does not support non-standard formats");
                                }
                                else
                                {
                                    httpRequestMessage.Headers.Add(key, keyValue.Value);
                                }
                                break;
                            case HttpHeaderResolution.CanAdd:
                                if (!httpRequestMessage.Headers.TryAddWithoutValidation(key, keyValue.Value))
                                    throw new Exception($"Http header '{key}' does not support non-standard formats");
                                break;
                            default:
                                throw new NotSupportedException("Unsupported http header resolution");
                        }
                    }
                    else
                    {
                        // Headers.Add validates the value and throws for content header names such
                        // as Content-Language, because those must be set on HttpContent.
                        httpRequestMessage.Headers.Add(key, keyValue.Value);
                    }
                }
            }

            return httpRequestMessage;
        }

        private static StringContent buildContentWithEncoding(FSharpOption<Encoding> contentEncoding, string content, string contentType)
        {
            // A None encoding falls back to UTF-8. StringContent writes the encoding's name as the
            // charset of its Content-Type.
            var encoding = OptionExt.DefaultValue(contentEncoding, Encoding.UTF8);
            return new StringContent(content, encoding, contentType);
        }

        // Useful when you need to remove the Content-Type header
        private static StringContent buildContentWithoutEncoding(FSharpOption<Encoding> contentEncoding, string content, string contentType)
        {
            var stringContent = new StringContent(content, OptionExt.DefaultValue(contentEncoding, Encoding.UTF8), contentType);

            // With no encoding, the text is still written as UTF-8 but the Content-Type header is
            // removed, so each multipart text part carries no type or charset. With an encoding,
            // the part keeps text/plain plus that charset.
            if (OptionExt.IsNone(contentEncoding))
                stringContent.Headers.ContentType = null;

            return stringContent;
        }

        public async Task<WebRequestMessage> BuildWebRequest(WebLocationDataConnector webLocationDataConnector, WebRequest webRequest, WebRequestValidationContext validationContext)
        {
            if (webLocationDataConnector is null)
                throw new ArgumentNullException(nameof(webLocationDataConnector));

            if (webRequest == null)
                throw new ArgumentNullException(nameof(webRequest));

            if (validationContext == null)
                throw new ArgumentNullException(nameof(validationContext));

            // Order matters: the URI needs the merged parameters, and the Content-Type check below
            // reads the merged headers.
            var requestParameters = combineUrlParameter(webLocationDataConnector, webRequest.UrlParameters);
            var headers = combineHeaders(webLocationDataConnector, webRequest.Headers);
            var uri = combineUri(webLocationDataConnector.BaseUrl, webRequest.Path, requestParameters);

            // The merged dictionary ignores case, so a "content-type" key from either source is
            // found.
            var contentTypeValue = tryGetHeaderContentValue(headers, "Content-Type");
            MediaTypeHeaderValue contentTypeHeader = null;

            if (!string.IsNullOrEmpty(contentTypeValue))
            {
                // Any Content-Type value that is not null or empty must parse, or the whole build
                // throws. Request headers override connector ones, so an empty value supplied by
                // the request switches the check off.
                if (!MediaTypeHeaderValue.TryParse(contentTypeValue, out contentTypeHeader))
                    throw new Exception("Content-Type header's value is invalid");

                // The charset may only come from the body's ContentEncoding; a charset written in
                // the header itself is rejected.
                if (!string.IsNullOrEmpty(contentTypeHeader.CharSet))
                    throw new Exception("Do not set CharSet when none of settings can be used (like SSS WebCRF Submit API)");
            }

            // content becomes DisplayBody, a readable form of the body: the text, the file path,
            // the encoded form, or the JSON.
            var content = string.Empty;
            HttpContent httpContent = null;
            Stream fileStream = null;

            switch (webRequest.WebRequestBody)
            {
                case WebRequestBody.Text body:
                    content = body.Content;

                    // Only the type/subtype part of the header is passed, so header parameters are
                    // dropped and the charset comes from the body's encoding.
                    httpContent = buildContentWithEncoding(body.ContentEncoding, body.Content, contentTypeHeader?.MediaType);
                    break;
                // httpContent stays null, so no body is sent. A Content-Type header produces only
                // a warning, and BuildHttpRequestMessage later drops it as CannotAdd.
                case WebRequestBody.Nothing _:
                    if (contentTypeHeader != null)
                    {
                        var message = "Content-Type header is set, but the request method (" + webRequest.HttpMethod.ToString().ToUpperInvariant() + ") does not contain a body content";

                        validationContext.AddSingleWarning("Content-Type header cannot be used without request body", message);
                    }
                    break;
                case WebRequestBody.FileRawContent body:
                    content = body.FilePath;

                    // The stream is opened here and kept in fileStream so that
                    // WebRequestMessage.Dispose can close it. A missing file makes File.OpenRead
                    // throw.
                    fileStream = File.OpenRead(body.FilePath);
                    httpContent = new StreamContent(fileStream);

                    if (contentTypeHeader != null)
                    {
                        httpContent.Headers.ContentType = contentTypeHeader;

                        // The charset is the encoding's WebName, for example "utf-8" for
                        // Encoding.UTF8. With no encoding, any charset is cleared.
                        if (OptionExt.IsSome(body.ContentEncoding))
                            httpContent.Headers.ContentType.CharSet = body.ContentEncoding.Value.WebName;
                        else
                            httpContent.Headers.ContentType.CharSet = null;
                    }
                    break;
                case WebRequestBody.MultipartFileForm body:
                    content = body.FilePath;

                    fileStream = File.OpenRead(body.FilePath);

                    // The boundary is a fixed prefix plus a new GUID in "N" format (32 hex
                    // digits), so it differs on each call.
                    var multiContent = new MultipartFormDataContent($"___MrpgForm_{Guid.NewGuid().ToString("N")}");
                    var fileContent = new StreamContent(fileStream);

                    if (contentTypeHeader != null)
                    {
                        fileContent.Headers.ContentType = contentTypeHeader;

                        if (OptionExt.IsSome(body.ContentEncoding))
                            fileContent.Headers.ContentType.CharSet = body.ContentEncoding.Value.WebName;
                        else
                            fileContent.Headers.ContentType.CharSet = null;
                    }

                    // Only the file name is sent, for example "C:\data\a.csv" becomes "a.csv".
                    multiContent.Add(fileContent, body.FileFormFieldName, Path.GetFileName(body.FilePath));

                    foreach (var value in body.FormData.GetValues())
                    {
                        // Each form value becomes its own text part named by its key.
                        var nameValue = buildContentWithoutEncoding(body.ContentEncoding, value.Value, "text/plain");

                        multiContent.Add(nameValue, value.Name);
                    }

                    httpContent = multiContent;
                    break;
                case WebRequestBody.Form body:
                    // The content is built from every key/value pair of FormData.
                    var newHttpContent = new LargeFormUrlEncodedContent(body.FormData.IterateKeyPair().Select(q => new KeyValuePair<string, string>(q.Key, q.Value)));

                    httpContent = newHttpContent;

                    // The parsed header, parameters included, replaces the content's own
                    // Content-Type.
                    if (contentTypeHeader != null)
                        httpContent.Headers.ContentType = contentTypeHeader;

                    // Reads the encoded body back so it can be shown. This is the only awaited
                    // step.
                    content = await httpContent.ReadAsStringAsync();
                    break;
                case WebRequestBody.Json body:
                    var jsonContent = jsonBodyContentFormatter.FormatContent(body);

                    content = jsonContent;

                    // JSON bodies default to application/json when no Content-Type header is set.
                    var contentTypeHeaderValue = contentTypeHeader?.MediaType ?? "application/json";

                    httpContent = buildContentWithEncoding(body.ContentEncoding,
                                                           jsonContent,
                                                           contentTypeHeaderValue);
                    break;
                default:
                    throw new NotSupportedException();
            }

            // The open file stream is handed to the message; disposing the message closes it.
            var webRequestMessage = new WebRequestMessage
            {
                DisplayBody = content,
                FileStream = fileStream,
                HttpContent = httpContent,
                RelativeUri = uri,
                Headers = headers,
                HttpMethod = buildHttpMethod(webRequest.HttpMethod)
            };

            // SetWebRequest is internal, so only code in this assembly ties the message to its
            // source request.
            webRequestMessage.SetWebRequest(webRequest);

            return webRequestMessage;
        }

        private string tryGetHeaderContentValue(Dictionary<string, string> headers, string key)
        {
            // Returns null when the key is absent, which BuildWebRequest treats as no
            // Content-Type.
            if (headers.TryGetValue(key, out var value))
                return value;

            return null;
        }

        /// <summary>
        /// Maps each WebRequestMethod value to an HttpMethod. Any other value throws.
        /// </summary>
        private static HttpMethod buildHttpMethod(WebRequestMethod webRequestMethod)
        {
            switch (webRequestMethod)
            {
                case WebRequestMethod.Delete:
                    return HttpMethod.Delete;
                case WebRequestMethod.Get:
                    return HttpMethod.Get;
                case WebRequestMethod.Head:
                    return HttpMethod.Head;
                case WebRequestMethod.Options:
                    return HttpMethod.Options;
                case WebRequestMethod.Patch:
                    // PATCH and TRACE are built by name.
                    return new HttpMethod("PATCH");
                case WebRequestMethod.Post:
                    return HttpMethod.Post;
                case WebRequestMethod.Put:
                    return HttpMethod.Put;
                case WebRequestMethod.Trace:
                    return new HttpMethod("TRACE");
                // MERGE and COPY are also built by name.
                case WebRequestMethod.Merge:
                    return new HttpMethod("MERGE");
                case WebRequestMethod.Copy:
                    return new HttpMethod("COPY");
                default:
                    throw new NotSupportedException();
            }
        }

        private static UrlParametersDictionary combineUrlParameter(WebLocationDataConnector webLocationDataConnector, UrlParametersDictionary webRequestParameters)
        {
            if (webLocationDataConnector is null)
                throw new ArgumentNullException(nameof(webLocationDataConnector));

            if (webRequestParameters == null)
                throw new ArgumentNullException(nameof(webRequestParameters));

            var parameters = webLocationDataConnector.UrlParameters;
            var dict = new UrlParametersDictionary();

            // The API key goes in as a URL parameter only for ApiKey authentication with Parameter
            // placement.
            if (webLocationDataConnector.AuthenticationType == WebLocationAuthenticationType.ApiKey
                && webLocationDataConnector.ApiKeyPlacement == WebLocationApiKeyPlacement.Parameter)
                dict.Add(webLocationDataConnector.ApiKeyParameterName, webLocationDataConnector.ApiKey);

            // Order of insertion: the API key first, then the connector's parameters, then the
            // request's parameters through CopyFrom.
            foreach (var par in parameters)
                dict.Add(par.Key, par.Value);

            dict.CopyFrom(webRequestParameters);

            return dict;
        }

        private static Dictionary<string, string> combineHeaders(WebLocationDataConnector webLocationDataConnector, Dictionary<string, string> webRequestHeaders)
        {
            if (webLocationDataConnector is null)
                throw new ArgumentNullException(nameof(webLocationDataConnector));

            if (webLocationDataConnector.Headers is null)
                throw new ArgumentNullException("webLocationDataConnector.Headers");

            if (webRequestHeaders == null)
                throw new ArgumentNullException(nameof(webRequestHeaders));

            // Later writes replace earlier ones, so precedence rises in this order: API key
            // header, Basic credentials, User-Agent, connector headers, request headers. Because
            // keys ignore case, a request "user-agent" replaces the default.
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            if (webLocationDataConnector.AuthenticationType == WebLocationAuthenticationType.ApiKey
                && webLocationDataConnector.ApiKeyPlacement == WebLocationApiKeyPlacement.Header)
                headers[webLocationDataConnector.ApiKeyHeaderName] = webLocationDataConnector.ApiKey;

            // Basic credentials are sent up front only when PreAuthenticate is set and Login is
            // not empty.
            if (webLocationDataConnector.AuthenticationType == WebLocationAuthenticationType.Basic
                && webLocationDataConnector.PreAuthenticate
                && !string.IsNullOrEmpty(webLocationDataConnector.Login))
            {
                var (key, value) =
                    AuthenticationBasicCredentialsEncoder.EncodeCredentials(webLocationDataConnector.Login, webLocationDataConnector.Password);

                headers[key] = value;
            }

            // DontSendUserAgent turns off only the default; a User-Agent from either header set is
            // still sent.
            if (!webLocationDataConnector.DontSendUserAgent)
                headers["User-Agent"] = productVersionHeader;

            foreach (var par in webLocationDataConnector.Headers)
                headers[par.Key] = par.Value;

            foreach (var par in webRequestHeaders)
                headers[par.Key] = par.Value;

            return headers;
        }

        private static Uri combineUri(string baseUri, string relativeUri, UrlParametersDictionary parameters)
        {
            if (relativeUri == null)
                throw new ArgumentNullException(nameof(relativeUri));

            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            if (!baseUri.StartsWith(Uri.UriSchemeHttp + Uri.SchemeDelimiter)
                && !baseUri.StartsWith(Uri.UriSchemeHttps + Uri.SchemeDelimiter))
                baseUri = Uri.UriSchemeHttp + Uri.SchemeDelimiter + baseUri;

            // A leading "/" or ".\" marks the path as a folder under the base URL.
            var isFolder = relativeUri.StartsWith("/")
                           || relativeUri.StartsWith(".\\");

            relativeUri = relativeUri.TrimStart(new[] { '/', '\\' });

            // Any other non-empty path that is not a bare query string is also treated as a
            // segment, so only an empty path or a "?" path skips the separating slash.
            if (!isFolder && relativeUri.Length > 0 && !relativeUri.StartsWith("?"))
                isFolder = true;

            if (isFolder && !baseUri.EndsWith("/"))
                baseUri += "/";

            // Only the base URL is checked here; the final URI is built by joining strings, so its
            // own parse errors come from the Uri constructor.
            if (!Uri.TryCreate(baseUri, UriKind.Absolute, out _))
                throw new Exception("Cannot compile Absolute Uri: invalid");

            var qsVals = WebRequestHelper.JoinWithQueryParameters(relativeUri, parameters);

            return new Uri(baseUri + qsVals, UriKind.Absolute);
        }
    }
}
