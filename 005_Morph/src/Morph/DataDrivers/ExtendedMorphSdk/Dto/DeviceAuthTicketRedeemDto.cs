using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// The ticket redeem request parameters
    /// </summary>
    [DataContract]
    public class DeviceAuthTicketRedeemDto
    {
        /// <summary>
        /// Identifier of a ticket to be redeemed
        /// @example "bc4b290e-8aba-4a67-8ff4-c3a7f5eb859f"
        /// </summary>
        [DataMember(Name = "ticketId")]
        public string TicketId { get; set; }
    }
}
