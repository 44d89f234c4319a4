using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// Ticket <b>cancel</b> operation parameters filled in correspond to the provided scheme.
    /// Establishes a an endpoint to be back-called on user action completion (not used yet).
    /// </summary>
    [DataContract]
    public class DeviceAuthTicketCancelDto
    {
        /// <summary>
        /// Identifier of a ticket, that has to be cancelled;
        /// @example "bc4b290e-8aba-4a67-8ff4-c3a7f5eb859f"
        /// </summary>
        [DataMember(Name = "ticketId")]
        public string TicketId { get; set; }
    }
}
