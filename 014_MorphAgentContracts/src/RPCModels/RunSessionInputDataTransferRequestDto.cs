using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Request for the input data of a run session.
    /// </summary>
    [ProtoContract]
    public class RunSessionInputDataTransferRequestDto
    {
        /// <summary>
        /// The token identifying the input data.
        /// </summary>
        [ProtoMember(1)]
        public string InputDataToken { get; set; } = default!;
    }
}
