/*
 * Wraps an ASP.NET Core HttpRequest in the IAdaptedHttpRequest shape used by the custom API
 * server. Path, method, scheme and host are copied into strings once in the constructor. The
 * caller supplies the headers, query, body stream and client address, and the object keeps no
 * reference to the HttpRequest afterwards. Encoding is worked out again from the Content-Type
 * header on every read.
 */
using Morph.Server.FSLogic.Models.CustomApiServer;

using Microsoft.AspNetCore.Http;
using System.Net;

namespace Morph.Server.WebConsole.Middleware.CustomApiServer
{
  public class AdaptedHttpRequest : IAdaptedHttpRequest
  {
    private readonly Stream _requestBody;
    private readonly bool _isLocalRequest;
    private readonly IPAddress _remoteIpAddress;

    /// <summary>
    /// Headers, query, body and remote address must be non-null. httpRequest is read only inside
    /// this constructor.
    /// </summary>
    public AdaptedHttpRequest(HttpRequest httpRequest, IPAddress remoteIpAddress, IAdaptedHeaderDictionary headers, IAdaptedQueryCollection query, Stream requestBody, bool isLocalRequest)
    {
      Headers = headers ?? throw new ArgumentNullException(nameof(headers));
      Query = query ?? throw new ArgumentNullException(nameof(query));
      _requestBody = requestBody ?? throw new ArgumentNullException(nameof(requestBody));
      _isLocalRequest = isLocalRequest;
      _remoteIpAddress = remoteIpAddress ?? throw new ArgumentNullException(nameof(remoteIpAddress));

      var pathBase = httpRequest.PathBase.Value;
      var path = httpRequest.Path.Value;

      // don't call ToString() because of encoding!
      var pvb = new System.Text.StringBuilder(pathBase.Length + path.Length);
      pvb.Append(pathBase);
      pvb.Append(path);

      // PathBase and Path are joined from their Value strings, e.g. "/api" + "/orders/1" gives
      // "/api/orders/1".
      PathValue = pvb.ToString();
      Method = httpRequest.Method;
      Scheme = httpRequest.Scheme;
      HostString = httpRequest.Host.Value;
    }

    public Stream Body => _requestBody;

    public string PathValue { get; }

    public string Method { get; }

    public string Scheme { get; }

    public IAdaptedHeaderDictionary Headers { get; }

    public IAdaptedQueryCollection Query { get; }

    public IPAddress RemoteIpAddress => _remoteIpAddress;

    public bool IsLocalRequest => _isLocalRequest;

    public string HostString { get; }

    /// <summary>
    /// Takes the charset parameter of Content-Type, e.g. "text/plain; charset=utf-16" yields
    /// UTF-16. A missing header, an unparsable media type or an absent charset all give UTF-8.
    /// </summary>
    public System.Text.Encoding Encoding
    {
      get
      {
        string mediaType = null;
        if (this.Headers.TryGetValue("Content-Type", out var headerValues))
        {
          var contentType = headerValues.ToString();
          if (System.Net.Http.Headers.MediaTypeHeaderValue.TryParse(contentType, out var mediaTypeHeaderValue))
          {
            mediaType = mediaTypeHeaderValue.CharSet;
          }
        }
        if (!string.IsNullOrEmpty(mediaType))
        { 
          try
          {
            return System.Text.Encoding.GetEncoding(mediaType);
          }
          catch (ArgumentException)
          {
            // unknown charset: fall back to UTF-8 below
          }
        }

        return System.Text.Encoding.UTF8;
      }
    }
  }
}
