using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Reads and acknowledges messages queued at web hook gateway endpoints.
    /// </summary>
    public interface IWebHookGatewayMessagesService
{
  /// <summary>
  /// Fetches messages from the gateway endpoint given by the link, according to the request.
  /// </summary>
  Task<WebHookGetMessagesResponse> GetMessagesAsync(WebHookGetMessagesRequest request, GatewayEndpointLink gatewayEndpointLink, CancellationToken cancellationToken);

  /// <summary>
  /// Acknowledges messages at the linked endpoint; the result reports the outcome of the
  /// acknowledgement.
  /// </summary>
  Task<AcknowledgeMessagesResult> AcknowledgeMessagesAsync(WebHookAcknowledgeMessagesRequest request, GatewayEndpointLink gatewayEndpointLink, CancellationToken cancellationToken);

  /// <summary>
  /// Returns true if there are pending messages in the specified endpoint
  /// </summary>
  Task<bool> HasPendingMessagesAsync(string webHookEndpointId, CancellationToken cancellationToken);

  /// <summary>
  /// Returns web hook endpoint ids/keys - that have unprocessed messages
  /// </summary>
  Task<string[]> GetWebHooksWithUnprocessedMessagesAsync(CancellationToken cancellationToken);
}
}
