/*
 * Turns the incoming HttpContext into an IAdaptedHttpRequest using request samples and proxy
 * options, with a caller-supplied disposable chain.
 */
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.CSContracts.Disposable;

namespace Morph.Server.WebConsole.Middleware.CustomApiServer;

public interface IAdaptedHttpRequestBuilder
{
    IAdaptedHttpRequest Build(HttpContext context, RequestSamples requestSamples, ApiProxyOptions proxyOptions, IDisposableChain disposableChain);
}
