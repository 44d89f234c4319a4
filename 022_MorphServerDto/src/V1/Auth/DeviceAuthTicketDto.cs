namespace Morph.Server.Dto.V1.Auth
{
    /// <summary>
    /// Device Access Authentication request confitmation page DTO
    /// </summary>
    public class DeviceAuthTicketDto
    {
        /// <summary>
        /// Device authentication request TicketId
        /// </summary>
        public string TicketId { get; set; }

        /// <summary>
        /// URL that end-user must visit to confirm authentication
        /// </summary>
        public string AuthUrl { get; set; }

        /// <summary>
        /// The time interval in seconds for polling the ticket status
        /// </summary>
        public int PollingIntervalSec { get; set; }

        /// <summary>
        /// Ticket timeout (seconds)
        /// </summary>
        public int ExpiresInSec { get; set; }
    }
}
