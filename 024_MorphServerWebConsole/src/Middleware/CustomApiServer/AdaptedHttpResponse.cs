/*
 * Exposes an ASP.NET Core HttpResponse through IAdaptedHttpResponse. Status, content type and
 * content length pass straight through to the response. Header names and values are escaped before
 * being set so they fit header syntax. The body is the real response stream only when writing is
 * permitted; otherwise writes go to Stream.Null and are discarded.
 */
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer;

using Microsoft.AspNetCore.Http;
using System.Linq;

namespace Morph.Server.WebConsole.Middleware.CustomApiServer
{
  public class AdaptedHttpResponse : IAdaptedHttpResponse
  {
    private readonly HttpResponse _httpResponse;
    private readonly Stream _bodyStream;

    public AdaptedHttpResponse(HttpResponse httpResponse, bool responseBodyWritePermitted)
    {
      _httpResponse = httpResponse;

      if (responseBodyWritePermitted)
        _bodyStream = httpResponse.Body;
      else
        _bodyStream = Stream.Null;
    }

    public int StatusCode
    {
      get => _httpResponse.StatusCode;
      set => _httpResponse.StatusCode = value;
    }

    public string ContentType
    {
      get => _httpResponse.ContentType;
      set => _httpResponse.ContentType = value;
    }

    /// <summary>
    /// The name is always percent-escaped with Uri.EscapeDataString. A value that starts with a URL
    /// scheme is first path-encoded, e.g. spaces become %20. Any value that still fails
    /// WebResponseHelper.IsHeaderCharactersValid is then fully escaped. A null value removes the
    /// header instead of setting it.
    /// </summary>
    public void SetHeader(string headerName, string headerValue)
    {
      headerName = Uri.EscapeDataString(headerName);

      if (headerValue != null)
      {
        if (headerValue.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) ||
            headerValue.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase) ||
            headerValue.StartsWith("ftp://", StringComparison.InvariantCultureIgnoreCase) ||
            headerValue.StartsWith("sftp://", StringComparison.InvariantCultureIgnoreCase) ||
            headerValue.StartsWith("ftps://", StringComparison.InvariantCultureIgnoreCase))
        {
          headerValue = System.Web.HttpUtility.UrlPathEncode(headerValue);
        }
      }

      if (
        headerValue != null &&
        !WebResponseHelper.IsHeaderCharactersValid(headerValue))
      {
        headerValue = Uri.EscapeDataString(headerValue);
      }

      if (headerValue != null)
        _httpResponse.Headers[headerName] = headerValue;
      else
        _httpResponse.Headers.Remove(headerName);
    }

    /// <summary>
    /// Escapes the name the same way SetHeader does, so it targets the header stored under that
    /// escaped name.
    /// </summary>
    public void RemoveHeader(string headerName)
    {
      headerName = Uri.EscapeDataString(headerName);
      _httpResponse.Headers.Remove(headerName);
    }

    public string[] HeaderNames => _httpResponse.Headers.Select(x => x.Key).ToArray();

    public Stream Body => _bodyStream;

    public long? ContentLength
    {
      get => _httpResponse.ContentLength;
      set => _httpResponse.ContentLength = value;
    }
  }
}
