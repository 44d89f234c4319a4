/*
 * Notification of a webhook's status, with its id and a version number.
 */
using Morph.WebHook.ApiModels.WebHook;

namespace Morph.WebHook.ApiModels.SignalR
{
    public class WebHookNotification
    {
        public string Id { get; set; }

        public int Version { get; set; }

        public WebHookStatusDto Status { get; set; }
    }
}
