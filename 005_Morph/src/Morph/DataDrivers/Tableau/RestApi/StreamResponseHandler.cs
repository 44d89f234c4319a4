/*
 * Exposes an HTTP response body as a stream, and ties the response's lifetime to that stream so it
 * is disposed when the caller closes or disposes it.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Tableau.RestApi;

public class StreamResponseHandler : IResponseHandler<Stream>
{
    public StreamResponseHandler()
    {
    }

    private static readonly StreamResponseHandler _instance = new StreamResponseHandler();
    public static StreamResponseHandler Instance => _instance;
    
    public async Task<Stream> HandleResponse(OptionallyDisposable<HttpResponseMessage> responseContainer)
    {
        var response = responseContainer.Value;
        var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        // Releases the response from the container so it stays open while the caller reads the
        // returned stream.
        responseContainer.DontDispose();
        return ProxyStream.Of(stream).AfterClose(() => response.Dispose()).AfterDispose(() => response.Dispose());
    }
}
