/*
 * Assembles an IAdaptedHttpRequest from the live HttpContext for the custom API server. Headers
 * and query are copied into adapted collections. The body may be wrapped so that it is
 * shadow-copied while it is read. The client address comes from X-Forwarded-For or from the
 * connection, depending on the proxy options. Any wrapper stream is handed to the caller's
 * disposable chain, which owns its lifetime.
 */
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.FSLogic.Models.CustomApiServer;

using Microsoft.AspNetCore.Http;
using Morph.CSContracts.Disposable;
using System.Net;
using Morph.Server.WebConsole.Extensions;

namespace Morph.Server.WebConsole.Middleware.CustomApiServer
{
  public class AdaptedHttpRequestBuilder : IAdaptedHttpRequestBuilder
  {
    /// <summary>
    /// Type of Stream.Null, used to recognise a request with no body so that it is not wrapped.
    /// </summary>
    private readonly Type _nullStreamType = Stream.Null.GetType();

    public IAdaptedHttpRequest Build(HttpContext context, RequestSamples requestSamples, ApiProxyOptions proxyOptions, IDisposableChain disposableChain)
    {
      if (context == null)
        throw new ArgumentNullException(nameof(context));

      if (disposableChain == null)
        throw new ArgumentNullException(nameof(disposableChain));

      var headerDictionary = AdaptedHeaderDictionaryBuilder.Build(context.Request.Headers);
      var queryCollection = AdaptedQueryCollectionBuilder.Build(context.Request.Query);

      var requestBody = context.Request.Body;

      //_postprocessing requires stream shadow-copying for a successful adaptation mechanism
      if (!requestSamples.IsNone && requestBody.GetType() != _nullStreamType)
      {
        // Wrapping happens only when request samples are enabled and the body is a real stream.
        // The wrapper replaces the request body, and its disposal is tied to disposableChain.
        var shadowCopyingStream = new StreamWithShadowCopying(context.Request.Body);

        disposableChain.RegisterForDispose(shadowCopyingStream.CreateDisposableContainer());

        requestBody = shadowCopyingStream;
      }

      // The forwarded address is used only under Auto header handling and only when the header
      // parses; otherwise the connection address is used. Local-request status is derived from
      // whichever address was chosen.
      var remoteIpAddress = proxyOptions.HeadersHandling.Equals(ProxyHeadersHandling.Auto)
                            && TryGetForwardedForIpAddress(context.Request, out var forwardedForIpAddress)
                            ? forwardedForIpAddress
                            : context.Connection.RemoteIpAddress;
      return new AdaptedHttpRequest(context.Request, remoteIpAddress, headerDictionary, queryCollection, requestBody, remoteIpAddress.IsLoopback());
    }

    private static bool TryGetForwardedForIpAddress(HttpRequest request, out IPAddress ipAddress)
    {
      ipAddress = null;

      if (!request.Headers.TryGetValue("X-Forwarded-For", out var headerValues))
        return false;

      var xForwardedAddresses = headerValues.ToString().Split(
        new[] { ',' }, 
        StringSplitOptions.RemoveEmptyEntries);

      if (xForwardedAddresses.Length == 0)
        return false;

      // the last entry is the one appended by the nearest proxy; earlier entries come from the client
      var nearestAddress = xForwardedAddresses[xForwardedAddresses.Length - 1];
      if (IPAddress.TryParse(nearestAddress.Trim(), out ipAddress))
        return true;

      ipAddress = null;
      return false;
    }
  }
}
