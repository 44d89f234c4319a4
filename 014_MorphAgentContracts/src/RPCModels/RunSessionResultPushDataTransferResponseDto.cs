using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Reply after pushing run session results, giving a ticket id.
    /// </summary>
    [ProtoContract]
    public class RunSessionResultPushDataTransferResponseDto
    {
        /// <summary>
        /// Unique identifier for the result data.
        /// </summary>
        [ProtoMember(1)]
        public string TicketId { get; set; }
    }
}
