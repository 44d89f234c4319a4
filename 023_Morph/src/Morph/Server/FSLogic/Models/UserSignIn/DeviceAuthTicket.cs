using System;

namespace Morph.Server.FSLogic.Models.UserSignIn
{
    /// <summary>
    /// A sign-in ticket of the device flow: the client opens AuthUrl in a browser and polls the ticket at the polling
    /// interval until the sign-in is done or the ticket expires.
    /// </summary>
    [Serializable]
    public sealed class DeviceAuthTicket
    {
        public DeviceAuthTicket(string ticketId, string authUrl, TimeSpan pollingInterval, DateTime expiresAtUtc)
        {
            TicketId = ticketId;
            AuthUrl = authUrl;
            PollingInterval = pollingInterval;
            ExpiresAtUtc = expiresAtUtc;
        }

        public string TicketId { get; }

        public string AuthUrl { get; }

        public TimeSpan PollingInterval { get; }

        public DateTime ExpiresAtUtc { get; }
    }
}
