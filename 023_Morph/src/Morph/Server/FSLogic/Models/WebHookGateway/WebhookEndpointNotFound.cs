using System;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// The web hook endpoint a request names is not known (an F# exception): the web hook messages API answers it as
    /// not found, with its message.
    /// </summary>
    [Serializable]
    public class WebhookEndpointNotFound : Exception
    {
        public WebhookEndpointNotFound(string message)
            : base(message)
        {
        }
    }
}
