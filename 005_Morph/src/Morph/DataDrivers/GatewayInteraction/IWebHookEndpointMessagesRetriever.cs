using System.Threading;
using System.Threading.Tasks;
using Morph.FSContracts;

namespace Morph.DataDrivers.GatewayInteraction
{
    /// <summary>
    /// Fetches webhook messages and acknowledges them once processed.
    /// </summary>
    public interface IWebHookEndpointMessagesRetriever
    {
        /// <summary>
        /// gets webhook messages
        /// </summary>
        Task<WebHookGetMessagesResponse> GetMessagesAsync(WebHookGetMessagesRequest request, CancellationToken cancellationToken);

        /// <summary>
        /// acknowledge messages
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<AcknowledgeMessagesResult> AcknowledgeMessagesAsync(WebHookAcknowledgeMessagesRequest request, CancellationToken cancellationToken);
    }
}
