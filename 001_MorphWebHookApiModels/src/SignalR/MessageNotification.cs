/*
 * Notification that names a client, a webhook and its type, an id and the last push time.
 */
using System;

namespace Morph.WebHook.ApiModels.SignalR
{
    public class MessageNotification 
    {
        public string ClientId { get; set; }

        public string WebHookId { get; set; }

        public DateTime LastPushDateTime { get; set; }

        public string Id { get; set; }

        public WebHookType WebHookType { get; set; }

    }
}
