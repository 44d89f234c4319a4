namespace Morph.Server.Dto.V1.Auth
{
    /// <summary>
    /// Request to redeem a device authentication ticket by its ID.
    /// </summary>
    public class DeviceAuthTicketRedeemDto
    {
        /// <summary>
        /// Device authentication request ID
        /// </summary>
        public string TicketId { get; set; }
    }
}
