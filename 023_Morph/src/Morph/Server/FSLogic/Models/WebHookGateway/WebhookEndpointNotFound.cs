using System;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// The gateway knows no webhook endpoint of that id (its messages cannot be read or acknowledged); the webhook
    /// messages API answers it as not found.
    /// </summary>
    [Serializable]
    public sealed class WebhookEndpointNotFound : Exception
    {
        public WebhookEndpointNotFound(string webHookEndpointId, Exception innerException)
            : base($"Webhook endpoint '{webHookEndpointId}' not found on the gateway", innerException)
        {
            WebHookEndpointId = webHookEndpointId;
        }

        public string WebHookEndpointId { get; }
    }
}
