using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Response that carries the input data as a stream.
    /// </summary>
    [ProtoContract]
    public class RunSessionInputDataTransferResponseDto
    {
        /// <summary>
        /// The input data stream.
        /// </summary>
        [ProtoMember(1)]
        public Stream Data { get; set; }
    }
}
