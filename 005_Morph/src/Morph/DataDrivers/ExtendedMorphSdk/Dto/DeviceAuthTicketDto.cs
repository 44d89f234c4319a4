using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// Ticket containing parameters of pending device authentication session
    /// </summary>
    [DataContract]
    public class DeviceAuthTicketDto
    {
        /// <summary>
        /// Identifier of a new created ticket
        /// </summary>
        [DataMember(Name = "ticketId")]
        public string TicketId { get; set; }

        /// <summary>
        /// URL for IdP that had to be automatically opened in OS default browser.
        /// </summary>
        [DataMember(Name = "authUrl")]
        public string AuthUrl { get; set; }

        /// <summary>
        /// Interval, in seconds, in which client has to poll the ticket redeem operation.
        /// </summary>
        [DataMember(Name = "pollingIntervalSec")]
        public int PollingIntervalSec { get; set; }

        /// <summary>
        /// Lifetime, in seconds, in which the authentication session marked by ticket has to be finished.
        /// If exceeded, the session is considering as timed out, and has to be re created.
        /// </summary>
        [DataMember(Name = "expiresInSec")]
        public int ExpiresInSec { get; set; }
    }
}
