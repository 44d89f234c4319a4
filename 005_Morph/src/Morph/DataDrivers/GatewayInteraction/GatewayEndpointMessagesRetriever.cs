/*
 * Fetches, acknowledges and probes webhook messages through the gateway, using the server URL,
 * webhook id and secret key from one injected data connector. Each call builds a new extended
 * client from the server URL and a gateway link from the id and secret, then sends one request.
 * Gateway results come back as success-or-error values. These methods either unwrap the success
 * value or throw the carried exception, so callers see failures as exceptions.
 */
namespace Morph.DataDrivers.GatewayInteraction
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.CSContracts.DataConnectors;
    using Morph.DataDrivers.ExtendedMorphSdk;
    using Morph.DataDrivers.MorphServer;
    using Morph.FSContracts;

    /// <summary>
    /// Represents a webhook message retriever that uses the Morph gateway endpoint and Morph API as the backend.
    /// </summary>
    public class GatewayEndpointMessagesRetriever : GatewayEndpointMessagesRetrieverBase, IWebHookEndpointMessagesRetriever
    {
        /// <summary>
        /// The connector is read again on every call, so its current URL, id and secret are used
        /// each time; the constructor rejects null.
        /// </summary>
        private readonly WebhookEndpointDataConnector dataConnector;

        /// <summary>
        /// Initializes a new instance of the <see cref="GatewayEndpointMessagesRetriever"/> class.
        /// </summary>
        /// <param name="dataConnector">The data connector.</param>
        public GatewayEndpointMessagesRetriever(WebhookEndpointDataConnector dataConnector)
        {
            this.dataConnector = dataConnector ?? throw new ArgumentNullException(nameof(dataConnector));
        }

        /// <inheritdoc/>
        public async Task<WebHookGetMessagesResponse> GetMessagesAsync(
            WebHookGetMessagesRequest request,
            CancellationToken cancellationToken)
        {
            // The using declaration disposes the client when the method exits, after the awaited
            // call has completed.
            using var client = MorphServerAuthenticationBroker.CreateExtendedClient(this.dataConnector.ServerUrl);
            var link = new GatewayEndpointLink(this.dataConnector.WebhookId, this.dataConnector.WebhookSecretKey);
            var result = await client.GatewayGetMessagesAsync(request, link, cancellationToken);
            // Either returns the response on success and rethrows the carried exception on error.
            return result.Either(a => a, ex => throw ex);
        }

        /// <inheritdoc/>
        public async Task CheckConnectorOrFail(
            CancellationToken cancellationToken)
        {
            using var client = MorphServerAuthenticationBroker.CreateExtendedClient(this.dataConnector.ServerUrl);
            // A fixed probe request whose messages are discarded; only a failed result matters
            // here.
            var request = new WebHookGetMessagesRequest(1, true, null);
            var link = new GatewayEndpointLink(this.dataConnector.WebhookId, this.dataConnector.WebhookSecretKey);
            var result = await client.GatewayGetMessagesAsync(request, link, cancellationToken);
            if (result.IsError)
            {
                throw result.ErrorValue;
            }
        }

        /// <inheritdoc/>
        public async Task<AcknowledgeMessagesResult> AcknowledgeMessagesAsync(
            WebHookAcknowledgeMessagesRequest request,
            CancellationToken cancellationToken)
        {
            // With nothing to acknowledge, no client is created and no gateway call is made; an
            // empty result is returned instead.
            if (request.Acknowledgments.Length == 0)
            {
                return new AcknowledgeMessagesResult(Array.Empty<WebHookMessageAcknowledgmentResultItem>());
            }

            using var client = MorphServerAuthenticationBroker.CreateExtendedClient(this.dataConnector.ServerUrl);
            var link = new GatewayEndpointLink(this.dataConnector.WebhookId, this.dataConnector.WebhookSecretKey);
            var result = await client.GatewayAcknowledgeMessagesAsync(request, link, cancellationToken);
            return result.Either(a => a, ex => throw ex);
        }
    }
}
