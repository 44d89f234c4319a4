/*
 * Session token record with an id, a one-time token, the owning client id and an optional claim
 * time.
 */
using System;

namespace Morph.WebHook.ApiModels.SignalR
{
    public class SessionToken
    {
        public string Id { get; set; }

        public string OneTimeToken { get; set; }

        public DateTime? ClaimedAt { get; set; }

        public string ClientId { get; set; }
    }
}
