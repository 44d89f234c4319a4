namespace Morph.DataDrivers.WebRequests;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

/// <summary>
/// A web request made final for sending: its address with the url parameters, its headers, its method and body,
/// and the body as text for display (and the file stream a file body is read from, which the sender disposes).
/// </summary>
public class InternalWebRequest
{
    public Uri FinalUri { get; set; }

    public Dictionary<string, string> FinalHeaders { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public HttpMethod FinalHttpMethod { get; set; } = HttpMethod.Get;

    /// <summary>Null for a request without a body.</summary>
    public HttpContent FinalRequestBody { get; set; }

    /// <summary>The body as shown to the user (empty for none).</summary>
    public string FinalRequestBodyString { get; set; } = string.Empty;

    /// <summary>The open file a file body is read from; null otherwise.</summary>
    public Stream FinalRequestBodyFileStream { get; set; }

    /// <summary>The request this one was made from.</summary>
    public WebRequest WebRequest { get; set; }
}
