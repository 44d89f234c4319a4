using System;
using System.Net.Http;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Tableau.RestApi;

/// <summary>
/// Represents the generic request
/// </summary>
public class Request : IRequest
{
    private readonly HttpMethod method;
    private readonly string requestUri;

    private readonly IRequestContent? content;
    private readonly (string, string)[]? customHeaders;

    /// <summary>
    /// Constructs an object
    /// </summary>
    /// <param name="method">HTTP method</param>
    /// <param name="requestUri">Request receiver URI</param>
    /// <param name="content">Request HTTP body content.</param>
    /// <param name="customHeaders">Request custom HTTP headers</param>
    public Request(HttpMethod method, string requestUri, IRequestContent? content = null, (string, string)[]? customHeaders = null)
    {
        if (method == null)
        {
            throw new ArgumentNullException(nameof(method));
        }
        StringUtil.EnsureNonEmptyStringArgument(requestUri, nameof(requestUri));
        this.method = method;
        this.requestUri = requestUri;
        this.content = content;
        this.customHeaders = customHeaders;
    }

    /// <summary>
    /// Creates an HTTP request message
    /// </summary>
    public HttpRequestMessage CreateRequestMessage()
    {
        // A relative address here resolves only against the sending client's base address.
        HttpRequestMessage request = new (method, requestUri);

        // Adding custom headers
        if (customHeaders != null && customHeaders.Length > 0)
        {
            // Request headers only: a content header such as Content-Type makes Add throw, so it
            // belongs on the body content. A repeated name adds another value rather than
            // replacing the first.
            Array.ForEach(customHeaders, (v) => request.Headers.Add(v.Item1, v.Item2));
        }
            
        // The body is built anew on each call, so every message gets its own content and can be
        // sent separately.
        if (content != null)
            request.Content = content.CreateHttpContent();
        
        return request;
    }
}
