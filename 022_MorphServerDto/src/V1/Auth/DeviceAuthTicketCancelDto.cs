namespace Morph.Server.Dto.V1.Auth
{
    /// <summary>
    /// Device authentication request cancel request DTO
    /// </summary>
    public class DeviceAuthTicketCancelDto
    {
        /// <summary>
        /// Device authentication request ID
        /// </summary>
        public string TicketId { get; set; }
    }
}
