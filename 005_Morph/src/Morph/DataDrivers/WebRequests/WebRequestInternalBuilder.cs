/*
 * Turns a connector definition and a request description into an HttpRequestMessage in two passes.
 * NewInternalWebRequest merges URL parameters and headers from the connector and the request,
 * builds the absolute URI, and creates the HttpContent for the body variant. It returns an
 * InternalWebRequest. NewHttpRequestMessage then copies that result into a message and filters
 * each header through a static table of header actions. The Content-Type header is read in the
 * first pass to type the body and dropped in the second, so the two methods must be called in that
 * order.
 */
namespace Morph.DataDrivers.WebRequests;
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
using Morph.FSContracts;
using Morph.DataDrivers.RestApi;

/// <summary>
/// Holds no instance state; every field is static and built once, so one builder can serve any
/// number of requests.
/// </summary>
public class WebRequestInternalBuilder
{
    private static readonly JsonBodyContentFormatter JsonFormatter = new JsonBodyContentFormatter();

    /// <summary>
    /// Filled by the static constructor; if reading the runtime version throws, the value stays
    /// empty and the User-Agent header is still sent with it.
    /// </summary>
    private static readonly string _userAgent = string.Empty;

    /// <summary>
    /// Header names here are matched case-insensitively; a header not in this table is added as is,
    /// and one that is in it follows its action in NewHttpRequestMessage.
    /// </summary>
    private static readonly Dictionary<string, HeaderAction>
        _knownHeadersActions =
            new(StringComparer.OrdinalIgnoreCase)
            {
                { "Content-Type", HeaderAction.Warning }, // it is controlled with the body type
                { "Content-Length", HeaderAction.Error },
                { "Transfer-Encoding", HeaderAction.Skip }, // ignored
                { "Expect", HeaderAction.Skip }, // it breaks requests
                { "Authorization", HeaderAction.ExtendedProperty },
            };

    static WebRequestInternalBuilder()
    {
        try
        {
            // Only major and minor are kept, so a runtime version of 8.0.1 gives "dotnet/8.0".
            var runtimeVersion = Version.Parse(Environment.Version.ToString());
            _userAgent = $"dotnet/{runtimeVersion.Major}.{runtimeVersion.Minor}";
        }
        catch (Exception)
        {
        }
    }

    public WebRequestInternalBuilder()
    {
    }

    /// <summary>
    /// Copies URI, body and method from the prepared request and adds each merged header, after its
    /// trimmed name has been looked up in the actions table.
    /// </summary>
    internal HttpRequestMessage NewHttpRequestMessage(WebLocationDataConnector webLocation, InternalWebRequest webRequest)
    {
        if (webLocation == null)
        {
            throw new ArgumentNullException(nameof(webLocation));
        }

        if (webRequest == null)
        {
            throw new ArgumentNullException(nameof(webRequest));
        }

        var message = new HttpRequestMessage
        {
            RequestUri = webRequest.FinalUri,
            Content = webRequest.FinalRequestBody,
            Method = webRequest.FinalHttpMethod,
        };
        foreach (var pair in webRequest.FinalHeaders)
        {
            // Entries with a null or empty name are dropped rather than passed to Headers.Add,
            // which would throw on them.
            if (string.IsNullOrEmpty(pair.Key))
            {
                continue;
            }

            var headerName = pair.Key.Trim();
            // The lookup and the add both use the trimmed name.
            if (_knownHeadersActions.TryGetValue(headerName, out var action))
            {
                switch (action)
                {
                    case HeaderAction.Skip:
                        continue;
                    case HeaderAction.Warning:
                        // Content-Type set among the headers is skipped here. It is read
                        // instead by NewInternalWebRequest, which uses it to type the body.
                        continue;
                    case HeaderAction.Error:
                        // Content-Length cannot be supplied by the user: any request carrying it
                        // fails here before the message is returned.
                        throw new Exception("Header '" + headerName + "' could not be set or overridden.");
                    case HeaderAction.ExtendedProperty:
                        // With non-standard Authorization allowed, the value is added without
                        // format checks, and a refused add becomes an error naming the header.
                        if (webLocation.AllowNonStandardAuthorizationHeader)
                        {
                            if (!message.Headers.TryAddWithoutValidation(headerName, pair.Value))
                            {
                                throw new Exception($"Header '{headerName}' could not be added: invalid encoding or other issues");
                            }

                            continue;
                        }

                        // Otherwise Headers.Add parses the value and throws if it is not a
                        // well-formed Authorization value.
                        message.Headers.Add(headerName, pair.Value);
                        continue;
                    default:
                        throw new NotImplementedException("Action with header not implemented");
                }
            }

            // HttpRequestHeaders.Add validates name and value and throws for values it cannot
            // parse.
            message.Headers.Add(headerName, pair.Value);
        }

        return message;
    }

    /// <summary>
    /// Used for both Text and Json bodies; an absent encoding falls back to UTF-8, and the media
    /// type is taken as given.
    /// </summary>
    private static StringContent JsonStringContent(FSharpOption<Encoding> encodingMaybe, string content, string mediaType) =>
        new StringContent(content, encodingMaybe.DefaultValue(Encoding.UTF8), mediaType);

    /// <summary>
    /// Builds one text part of a multipart form with the shared encoding, or UTF-8 when none is
    /// chosen.
    /// </summary>
    private static StringContent makeFormDataItemContent(FSharpOption<Encoding> encodingMaybe, string content, string mediaType)
    {
        var resultContent = new StringContent(content, encodingMaybe.DefaultValue(Encoding.UTF8), mediaType);
        if (encodingMaybe.IsNone())
        {
            // With no encoding chosen, the part's Content-Type header is removed entirely, so the
            // part goes out without a type or charset.
            resultContent.Headers.ContentType = null;
        }

        return resultContent;
    }

    /// <summary>
    /// Merges URL parameters and headers, builds the URI, then picks the body from the
    /// WebRequestBody variant, typed by any Content-Type found in the merged headers.
    /// </summary>
    internal async Task<InternalWebRequest> NewInternalWebRequest(WebLocationDataConnector webLocation, WebRequest webRequest, WebRequestValidationContext validationContext)
    {
        if (webLocation == null)
        {
            throw new ArgumentNullException(nameof(webLocation));
        }

        if (webRequest == null)
        {
            throw new ArgumentNullException(nameof(webRequest));
        }

        if (validationContext == null)
        {
            throw new ArgumentNullException(nameof(validationContext));
        }

        var urlParameters = BuildUrlParameters(webLocation, webRequest.UrlParameters);

        var headers = BuildHttpRequestHeader(webLocation, webRequest.Headers);
        var uri = BuildHttpRequestUri(webLocation.BaseUrl, webRequest.Path, urlParameters);
        // The merged dictionary ignores case, so "content-type" from either the connector or the
        // request is found here.
        var contentType = this.getHeaderbyName(headers, "Content-Type");
        MediaTypeHeaderValue? contentTypeHeader = null;
        if (!string.IsNullOrEmpty(contentType))
        {
            if (!MediaTypeHeaderValue.TryParse(contentType, out contentTypeHeader))
            {
                throw new Exception("Invalid Content-Type header value");
            }

            // A charset in the header is rejected because the encoding is taken only from the
            // body's own encoding field.
            if (!string.IsNullOrEmpty(contentTypeHeader.CharSet))
                throw new Exception(
                    "Content-Type 'charset' must not be set in the Content-Type header. " +
                    "Use the content encoding field of the 'Text', 'Form data' or 'File (multipart/form-data)' request body.");
        }

        var finalBodyString = string.Empty;
        HttpContent? finalHttpContent = null;
        Stream? finalFileStream = null;
        switch (webRequest.WebRequestBody)
        {
            case WebRequestBody.Text text:
                // For Text the stored body string is the raw content; with no Content-Type header
                // the media type passed on is null.
                finalBodyString = text.Content;
                var finalStringContent =
                    JsonStringContent(
                        text.ContentEncoding,
                        text.Content,
                        contentTypeHeader?.MediaType);
                finalHttpContent = finalStringContent;
                break;

            case WebRequestBody.Nothing:
                if (contentTypeHeader != null)
                {
                    var warning =
                        $"Body content type for '{webRequest.HttpMethod.ToString().ToUpperInvariant()}' requests will be ignored. Use field 'Body' to set Content-Type and Content-Encoding.";
                    // With no body, a Content-Type header only raises a warning. The header stays
                    // in the merged set, and NewHttpRequestMessage skips it.
                    validationContext.AddSingleWarning("Content-Type set but has no effect", warning);
                }

                break;

            case WebRequestBody.FileRawContent fileContent:
                // Here the stored body string is the file path, not the file's text; the opened
                // stream is kept both in the StreamContent and on the result.
                finalBodyString = fileContent.FilePath;
                var fileStream = File.OpenRead(fileContent.FilePath);
                finalFileStream = fileStream;
                finalHttpContent = new StreamContent(fileStream);
                // Without a Content-Type header the stream content gets no type at all; with one,
                // the charset comes from the encoding's WebName, for example "utf-8" for UTF-8.
                if (contentTypeHeader != null)
                {
                    finalHttpContent.Headers.ContentType = contentTypeHeader;
                    if (OptionExt.IsSome(fileContent.ContentEncoding))
                    {
                        finalHttpContent.Headers.ContentType.CharSet = fileContent.ContentEncoding.Value.WebName;
                    }
                    else
                    {
                        // charset is not specified explicitly, avoiding it
                        finalHttpContent.Headers.ContentType.CharSet = null;
                    }
                }

                break;
            case WebRequestBody.MultipartFileForm multipart:
                finalBodyString = multipart.FilePath;
                var multipartFileStream = File.OpenRead(multipart.FilePath);
                finalFileStream = multipartFileStream;
                // A fresh boundary per request: "upload----" followed by the 32 hex digits of a
                // new Guid in "N" format.
                var boundary = "upload----" + Guid.NewGuid().ToString("N");
                var multipartContent = new MultipartFormDataContent(boundary);
                var multipartFileContent = new StreamContent(multipartFileStream);
                if (contentTypeHeader != null)
                {
                    multipartFileContent.Headers.ContentType = contentTypeHeader;
                    if (OptionExt.IsSome(multipart.ContentEncoding))
                    {
                        multipartFileContent.Headers.ContentType.CharSet = multipart.ContentEncoding.Value.WebName;
                    }
                    else
                    {
                        // charset is not specified explicitly, avoiding it
                        multipartFileContent.Headers.ContentType.CharSet = null;
                    }
                }

                // The file part uses the configured field name and only the file name of the path,
                // so a path ending in "\data\a.csv" is sent as "a.csv".
                multipartContent.Add(multipartFileContent, multipart.FileFormFieldName, Path.GetFileName(multipart.FilePath));

                // Each form value becomes a text/plain part named by its key, sharing the file
                // part's encoding choice.
                foreach (var formDataItem in multipart.FormData.GetValues())
                {
                    multipartContent.Add(
                        makeFormDataItemContent(multipart.ContentEncoding, formDataItem.Value, "text/plain"),
                        formDataItem.Name);
                }

                finalHttpContent = multipartContent;
                break;
            case WebRequestBody.Form formData:
                // The same key may appear more than once, since the pairs are copied from
                // IterateKeyPair one by one.
                finalHttpContent = new LargeFormUrlEncodedContent(formData.FormData.IterateKeyPair().Select(pair => new KeyValuePair<string, string>(pair.Key, pair.Value)));
                if (contentTypeHeader != null)
                {
                    finalHttpContent.Headers.ContentType = contentTypeHeader;
                }

                // The body string is read back from the content, so it holds the encoded form text
                // as it will be sent.
                finalBodyString = await finalHttpContent.ReadAsStringAsync();
                break;
            case WebRequestBody.Json jsonBody:
                var jsonString = JsonFormatter.FormatContent(jsonBody);
                finalBodyString = jsonString;
                finalHttpContent =
                    JsonStringContent(
                        jsonBody.ContentEncoding,
                        jsonString,
                        contentTypeHeader?.MediaType ?? "application/json");
                break;
            default:
                throw new NotImplementedException();
        }

        // FinalHeaders still holds Content-Type and every other merged header;
        // NewHttpRequestMessage does the filtering.
        var finalMessage = new InternalWebRequest
        {
            FinalRequestBodyString = finalBodyString,
            FinalRequestBodyFileStream = finalFileStream,
            FinalRequestBody = finalHttpContent,
            FinalUri = uri,
            FinalHeaders = headers,
            FinalHttpMethod = OfWebRequestMethod(webRequest.HttpMethod),
            WebRequest = webRequest,
        };
        return finalMessage;
    }

    /// <summary>
    /// Returns null when absent; case sensitivity follows the dictionary's comparer, which is
    /// case-insensitive for the merged headers.
    /// </summary>
    private string? getHeaderbyName(Dictionary<string, string> headers, string headerName)
    {
        if (headers.TryGetValue(headerName, out var s))
        {
            return s;
        }

        return null;
    }

    /// <summary>
    /// MERGE, COPY and PATCH have no static HttpMethod property used here, so they are built from
    /// their names; any other value throws NotSupportedException.
    /// </summary>
    private static HttpMethod OfWebRequestMethod(WebRequestMethod method)
    {
        switch (method)
        {
            case WebRequestMethod.Delete:
                return HttpMethod.Delete;
            case WebRequestMethod.Get:
                return HttpMethod.Get;
            case WebRequestMethod.Head:
                return HttpMethod.Head;
            case WebRequestMethod.Options:
                return HttpMethod.Options;
            case WebRequestMethod.Merge:
                return new HttpMethod("MERGE");
            case WebRequestMethod.Post:
                return HttpMethod.Post;
            case WebRequestMethod.Put:
                return HttpMethod.Put;
            case WebRequestMethod.Copy:
                return new HttpMethod("COPY");
            case WebRequestMethod.Patch:
                return new HttpMethod("PATCH");
            default:
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Builds a new dictionary in a fixed order: the API key parameter when configured, then the
    /// connector's parameters, then the request's via CopyFrom.
    /// </summary>
    private static UrlParametersDictionary BuildUrlParameters(WebLocationDataConnector webLocation, UrlParametersDictionary requestUrlParameters)
    {
        if (webLocation == null)
        {
            throw new ArgumentNullException(nameof(webLocation));
        }

        if (requestUrlParameters == null)
        {
            throw new ArgumentNullException(nameof(requestUrlParameters));
        }

        var connectorUrlParameters = webLocation.UrlParameters;

        var urlParameters = new UrlParametersDictionary();
        if (webLocation.AuthenticationType == WebLocationAuthenticationType.ApiKey &&
            webLocation.ApiKeyPlacement == WebLocationApiKeyPlacement.Parameter)
        {
            // Added only for API-key authentication placed in the query string, and always first.
            urlParameters.Add(webLocation.ApiKeyParameterName, webLocation.ApiKey);
        }

        // 1. connector's URL parameters
        foreach (var pair in connectorUrlParameters)
        {
            urlParameters.Add(pair.Key, pair.Value);
        }

        // 2. request's URL parameters
        urlParameters.CopyFrom(requestUrlParameters);
        return urlParameters;
    }


    /// <summary>
    /// Later writes overwrite earlier ones under a case-insensitive key, so request headers beat
    /// connector headers, which beat User-Agent and the authentication headers.
    /// </summary>
    private static Dictionary<string, string> BuildHttpRequestHeader(WebLocationDataConnector webLocation, Dictionary<string, string> headers)
    {
        if (webLocation == null)
        {
            throw new ArgumentNullException(nameof(webLocation));
        }

        if (webLocation.Headers == null)
        {
            throw new ArgumentNullException(nameof(webLocation.Headers));
        }

        if (headers == null)
        {
            throw new ArgumentNullException(nameof(headers));
        }

        // Overwriting an existing key keeps the casing of the first insertion; a connector "x-id:
        // 1" followed by a request "X-Id: 2" ends as "x-id: 2".
        var headersDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        if (webLocation.AuthenticationType == WebLocationAuthenticationType.ApiKey &&
            webLocation.ApiKeyPlacement == WebLocationApiKeyPlacement.Header)
        {
            headersDictionary[webLocation.ApiKeyHeaderName] = webLocation.ApiKey;
        }

        // Basic credentials are sent up front only when pre-authentication is on and a login is
        // present; an empty login adds no header.
        if (webLocation.AuthenticationType == WebLocationAuthenticationType.Basic &&
            webLocation.PreAuthenticate &&
            !string.IsNullOrEmpty(webLocation.Login))
        {
            var (headerName, headerValue) = AuthenticationBasicCredentialsEncoder.EncodeCredentials(
                webLocation.Login,
                webLocation.Password);
            headersDictionary[headerName] = headerValue;
        }

        // The User-Agent entry is written before the connector and request headers, so either can
        // replace it.
        if (!webLocation.DontSendUserAgent)
        {
            headersDictionary["User-Agent"] = _userAgent;
        }

        // 1. connector's headers
        foreach (var pair in webLocation.Headers)
        {
            headersDictionary[pair.Key] = pair.Value;
        }

        // 2. method's headers
        foreach (var pair in headers)
        {
            headersDictionary[pair.Key] = pair.Value;
        }

        return headersDictionary;
    }

    private static Uri BuildHttpRequestUri(string baseUrl, string path, UrlParametersDictionary urlParameters)
    {
        if (path == null)
        {
            throw new ArgumentNullException(nameof(path));
        }

        if (urlParameters == null)
        {
            throw new ArgumentNullException(nameof(urlParameters));
        }

        var baseUri = baseUrl;
        if (!(baseUri.StartsWith(Uri.UriSchemeHttp + Uri.SchemeDelimiter) ||
              baseUri.StartsWith(Uri.UriSchemeHttps + Uri.SchemeDelimiter)))
        {
            // it's a base uri if HttpClient knows about it
            baseUri = Uri.UriSchemeHttp + Uri.SchemeDelimiter + baseUri;
        }

        var url = path;

        // A path beginning with / or \ always gets exactly one slash after the base, because
        // leading separators are trimmed and one is added back.
        var concatenateWithSlash = url.StartsWith(@"\") || url.StartsWith(@"/");
        url = url.TrimStart('/', '\\');
        // A path that starts with "?" is a bare query string and is appended with no slash; an
        // empty path also adds none.
        if (!concatenateWithSlash && url.Length > 0 && !url.StartsWith(@"?"))
        {
            // it's not a query strings part, ensure that a slash is placed in between
            concatenateWithSlash = true;
        }

        if (concatenateWithSlash && !baseUri.EndsWith(@"/"))
        {
            baseUri = baseUri + @"/";
        }

        // Only the base is checked here; the joined URI is checked by the Uri constructor below,
        // which throws if it is invalid.
        if (!Uri.TryCreate(baseUri, UriKind.Absolute, out var _))
        {
            throw new Exception("Base URI not valid");
        }

        var queryString = WebRequestHelper.JoinWithQueryParameters(url, urlParameters);
        return new Uri(baseUri + queryString, UriKind.Absolute);
    }

    /// <summary>
    /// Warning drops the header from the message, Error throws, Skip drops it silently, and
    /// ExtendedProperty applies the Authorization rules.
    /// </summary>
    private enum HeaderAction
    {
        Warning,
        Error,
        Skip,
        ExtendedProperty,
    }
}
